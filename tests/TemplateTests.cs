/*
 * Checks that a permission template survives XmlSerializer in both directions. The root is
 * Template, with Permission elements holding Name and Level attributes under Permissions, and
 * optional Rule elements under PermissionRules. Exporting writes no rules element, and reading
 * back fills both the nodes and the rules.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Crm.Sdk.Messages;
using VallaZa.Wpf.Crm2011RoleManager.Models;
using Xunit;

public class TemplateTests
{
    static readonly XmlSerializer serializer = new XmlSerializer(typeof(PermissionNodeSerializationHelper));

    [Fact]
    public void ExportWritesThePermissionsAndNoRules()
    {
        var writer = new StringWriter();
        // The helper is built from nodes only, with no rules given, and the exported XML must then
        // contain no PermissionRules element.
        serializer.Serialize(writer, new PermissionNodeSerializationHelper(new List<PermissionNode>()
        {
            new PermissionNode() { Name = "prvReadAccount", Level = PrivilegeDepth.Deep }
        }));
        var root = XElement.Parse(writer.ToString());
        Assert.Equal("Template", root.Name.LocalName);
        Assert.Null(root.Element("PermissionRules"));
        var permission = root.Element("Permissions").Element("Permission");
        Assert.Equal("prvReadAccount", (string)permission.Attribute("Name"));
        // The depth is written as its enum name, not its number.
        Assert.Equal("Deep", (string)permission.Attribute("Level"));
    }

    [Fact]
    public void ATemplateReadsBackWithItsRules()
    {
        // Hand-written XML with the attributes in a different order, which the serializer must
        // still read.
        var xml = "<Template><Permissions><Permission Level=\"Global\" Name=\"prvExportToExcel\" /></Permissions>"
            + "<PermissionRules><Rule Source=\"Sales\" Name=\"Read\" /></PermissionRules></Template>";
        var template = (PermissionNodeSerializationHelper)serializer.Deserialize(new StringReader(xml));
        Assert.Equal(PrivilegeDepth.Global, Assert.Single(template.Nodes).Level);
        Assert.Equal("Sales", Assert.Single(template.Rules).Source);
    }
}
