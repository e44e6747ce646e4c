/*
 * XML-serializable model for a permissions template: a root "Template" element holding a
 * "Permissions" list of name and depth pairs and a "PermissionRules" list of source and name
 * pairs. The classes only carry data for XmlSerializer, which writes each property marked
 * XmlAttribute as an attribute of its item element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Crm.Sdk.Messages;

namespace VallaZa.Wpf.Crm2011RoleManager.Models
{
    /// <summary>
    /// PermissionNode
    /// </summary>
    public class PermissionNode
    {
        #region Properties
        /// <summary>
        /// Level
        /// </summary>
        [XmlAttribute()]
        public PrivilegeDepth Level { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        [XmlAttribute()]
        public string Name { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create each item while
        /// deserializing.
        /// </summary>
        public PermissionNode() { }
        #endregion
    }

    /// <summary>
    /// PermissionRule
    /// </summary>
    public class PermissionRule
    {
        #region Properties
        /// <summary>
        /// Source
        /// </summary>
        [XmlAttribute()]
        public string Source { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        [XmlAttribute()]
        public string Name { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Parameterless constructor for the same reason: XmlSerializer creates each rule item
        /// through it.
        /// </summary>
        public PermissionRule() { }
        #endregion
    }

    /// <summary>
    /// PermissionNodeSerializationHelper
    /// </summary>
    [XmlRoot("Template", Namespace = "", IsNullable = false)]
    public class PermissionNodeSerializationHelper
    {
        #region Properties
        /// <summary>
        /// Nodes
        /// </summary>
        [XmlArray("Permissions"), XmlArrayItem("Permission")]
        public List<PermissionNode> Nodes { get; set; }

        /// <summary>
        /// Rules
        /// </summary>
        [XmlArray("PermissionRules"), XmlArrayItem("Rule")]
        public List<PermissionRule> Rules { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Used by XmlSerializer on load, so both lists exist even before any items are read.
        /// </summary>
        public PermissionNodeSerializationHelper()
        {
            Nodes = new List<PermissionNode>();
            Rules = new List<PermissionRule>();
        }

        /// <summary>
        /// Wraps an existing node list without copying it, so later changes to the caller's list
        /// show up here.
        /// </summary>
        public PermissionNodeSerializationHelper(List<PermissionNode> n)
        {
            Nodes = n;
            // Rules is left null here, unlike the parameterless constructor, so code reading Rules
            // from this instance must allow for null.
            Rules = null;
        }
        #endregion
    }
}
