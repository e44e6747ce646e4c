/*
 * Wraps a privilege record held in an Entity and exposes its id, name and four allowed-depth flags
 * as typed properties. Equality and hashing go by the entity id, so two wrappers around the same
 * record match in collections and lookups. CanBe maps a requested depth onto the matching flag.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;

namespace VallaZa.Wpf.Crm2011RoleManager.Models
{
    /// <summary>
    /// Extended Privilege
    /// </summary>
    public class Privilege
    {
        #region Properties
        /// <summary>
        /// The entity (privilege) information
        /// </summary>
        public Entity Entity { get; set; }
        #endregion

        #region Overridden Methods/Properties
        /// <summary>
        /// Constructor
        /// </summary>
        public Privilege(Entity e)
        {
            Entity = e;
        }

        /// <summary>
        /// Two Privilege objects are equal when their underlying entity ids match, even if the
        /// Entity objects differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Privilege)
            {
                return (obj as Privilege).Id.Equals(this.Id);
            }
            // Any non-Privilege argument falls back to the default object comparison.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same id that Equals compares, keeping equal privileges in the same hash
            // bucket.
            return Id.GetHashCode();
        }
        #endregion

        #region Shortcut Properties
        /// <summary>
        /// Id
        /// </summary>
        public System.Guid Id
        {
            get { return this.Entity.Id; }
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            // Reads the raw attribute and casts it; the getter assumes a "name" attribute holding
            // a string is present in the entity.
            get { return (string)this.Entity["name"]; }
        }

        /// <summary>
        /// Can Be Local
        /// </summary>
        public bool CanBeLocal
        {
            // Like the other three flags, the bool cast assumes the attribute was retrieved and is
            // non-null.
            get { return (bool)Entity["canbelocal"]; }
        }

        /// <summary>
        /// Can Be Deep
        /// </summary>
        public bool CanBeDeep
        {
            get { return (bool)Entity["canbedeep"]; }
        }

        /// <summary>
        /// Can Be Basic
        /// </summary>
        public bool CanBeBasic
        {
            get { return (bool)Entity["canbebasic"]; }
        }

        /// <summary>
        /// Can Be Global
        /// </summary>
        public bool CanBeGlobal
        {
            get { return (bool)Entity["canbeglobal"]; }
        }

        /// <summary>
        /// CanBe - Indicates if can be for a particular depth
        /// </summary>
        public bool CanBe(PrivilegeDepth? depth)
        {
            // A null depth skips every check and reaches the final return true, so "no depth"
            // counts as allowed.
            if (depth != null)
            {
                if (depth.Value == PrivilegeDepth.Basic)
                {
                    return CanBeBasic;
                }
                else if (depth.Value == PrivilegeDepth.Local)
                {
                    return CanBeLocal;
                }
                else if (depth.Value == PrivilegeDepth.Deep)
                {
                    return CanBeDeep;
                }
                else if (depth.Value == PrivilegeDepth.Global)
                {
                    return CanBeGlobal;
                }
            }
            // Also reached for any depth value other than the four checked above. For example,
            // CanBe(PrivilegeDepth.Deep) returns CanBeDeep, while CanBe(null) returns true.
            return true;
        }
        #endregion

    }
}
