/*
 * Checks how the permission models move between depths, accept or refuse a depth, derive display
 * names and compare. Each test builds its input from two helpers. One makes SDK privilege metadata
 * with chosen CanBe flags, and the other makes a privilege Entity carrying all four canbe
 * attributes. Cycle then records the states that repeated Next calls pass through. The depth-tool
 * test chains its applicators on one cell, so each step starts from the state the previous step
 * left.
 */
using System;
using System.Collections.Generic;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using VallaZa.Wpf.Crm2011RoleManager.Models;
using Xunit;

public class PermissionTests
{
    // The SDK keeps the metadata's constructor and setters from the public, as the server fills them.
    static SecurityPrivilegeMetadata Metadata(params PrivilegeDepth[] depths)
    {
        // Passing true lets Activator use the nonpublic constructor. Depths that are not listed
        // keep the default false.
        var metadata = (SecurityPrivilegeMetadata)Activator.CreateInstance(typeof(SecurityPrivilegeMetadata), true);
        foreach (var depth in depths)
        {
            typeof(SecurityPrivilegeMetadata).GetProperty("CanBe" + depth).SetValue(metadata, true);
        }
        return metadata;
    }

    static Privilege Privilege(string name, params PrivilegeDepth[] depths)
    {
        var entity = new Entity("privilege", Guid.NewGuid());
        entity["name"] = name;
        foreach (var depth in new[] { PrivilegeDepth.Basic, PrivilegeDepth.Local, PrivilegeDepth.Deep, PrivilegeDepth.Global })
        {
            // All four flags are written, as false when not listed, so Privilege never meets a
            // missing canbe attribute.
            entity["canbe" + depth.ToString().ToLowerInvariant()] = Array.IndexOf(depths, depth) >= 0;
        }
        return new Privilege(entity);
    }

    /// <summary>
    /// Three calls are enough for a privilege with two allowed depths: two steps, then the wrap
    /// back to no depth.
    /// </summary>
    static List<PrivilegeDepth?> Cycle(Func<PrivilegeDepth?> next)
    {
        var seen = new List<PrivilegeDepth?>();
        for (var i = 0; i < 3; i++)
        {
            seen.Add(next());
        }
        return seen;
    }

    [Fact]
    public void CellNextSkipsTheDepthsThePrivilegeDoesNotAllowAndWrapsToNone()
    {
        // Status starts empty. With Local and Global allowed, Next gives Local and then Global,
        // skipping Basic and Deep, and then returns to null.
        var cell = new PermissionCell() { Metadata = Metadata(PrivilegeDepth.Local, PrivilegeDepth.Global) };
        Assert.Equal(new PrivilegeDepth?[] { PrivilegeDepth.Local, PrivilegeDepth.Global, null },
            Cycle(() => { cell.Next(); return cell.Status; }));
    }

    [Fact]
    public void CellSupportsOnlyTheAllowedDepthsAndNone()
    {
        var cell = new PermissionCell() { Metadata = Metadata(PrivilegeDepth.Basic, PrivilegeDepth.Deep) };
        // Null stands for no depth and is accepted whatever the flags say.
        Assert.True(cell.Supports(null));
        Assert.True(cell.Supports(PrivilegeDepth.Deep));
        Assert.False(cell.Supports(PrivilegeDepth.Local));
        Assert.False(cell.Supports(PrivilegeDepth.Global));
    }

    [Fact]
    public void OtherLineNextSkipsTheDepthsThePrivilegeDoesNotAllow()
    {
        var line = new OtherPermissionLine(Privilege("prvReadLicense", PrivilegeDepth.Basic, PrivilegeDepth.Global));
        Assert.Equal(new PrivilegeDepth?[] { PrivilegeDepth.Basic, PrivilegeDepth.Global, null },
            Cycle(() => { line.Next(); return line.Status; }));
    }

    [Fact]
    public void OtherLineDisplayNameIsTheFixedLabelOrOneDerivedFromTheName()
    {
        // With the prv prefix dropped and the words split at capitals, the names give the expected
        // labels. A name without the prefix gives an empty string.
        Assert.Equal("Bulk Delete", new OtherPermissionLine(Privilege("prvBulkDelete")).DisplayName);
        Assert.Equal("Read Own Calendar Item", new OtherPermissionLine(Privilege("prvReadOwnCalendarItem")).DisplayName);
        Assert.Equal(string.Empty, new OtherPermissionLine(Privilege("ReadThing")).DisplayName);
    }

    [Fact]
    public void PrivilegeCanBeReadsItsDepthFlags()
    {
        var privilege = Privilege("prvExportToExcel", PrivilegeDepth.Global);
        Assert.True(privilege.CanBe(PrivilegeDepth.Global));
        Assert.False(privilege.CanBe(PrivilegeDepth.Basic));
        // Null (no depth) counts as allowed even when only Global is set.
        Assert.True(privilege.CanBe(null));
    }

    [Fact]
    public void PrivilegesWithTheSameIdAreEqual()
    {
        var privilege = Privilege("prvMerge", PrivilegeDepth.Global);
        // The second privilege has the same id but no name or flags. Equality and the hash code
        // must follow the id alone, and a fresh id makes otherwise identical privileges unequal.
        var same = new Privilege(new Entity("privilege", privilege.Id));
        Assert.Equal(privilege, same);
        Assert.Equal(privilege.GetHashCode(), same.GetHashCode());
        Assert.NotEqual(privilege, Privilege("prvMerge", PrivilegeDepth.Global));
    }

    [Fact]
    public void MetadataCanBeReadsItsDepthFlags()
    {
        var metadata = Metadata(PrivilegeDepth.Basic, PrivilegeDepth.Local);
        Assert.True(metadata.CanBe(PrivilegeDepth.Local));
        Assert.False(metadata.CanBe(PrivilegeDepth.Deep));
        Assert.True(metadata.CanBe(null));
    }

    [Fact]
    public void DepthToolsClearSetWhereAllowedOrToggle()
    {
        var cell = new PermissionCell() { Metadata = Metadata(PrivilegeDepth.Local, PrivilegeDepth.Global), Status = PrivilegeDepth.Local };
        // Basic is not allowed (only Local and Global are), so the cell keeps Local. Global is
        // allowed and replaces Local. Clear then empties the cell.
        new PrivilegeDepthApplicator() { PrivilegeDepth = PrivilegeDepth.Basic }.Apply(cell);
        Assert.Equal(PrivilegeDepth.Local, cell.Status);
        new PrivilegeDepthApplicator() { PrivilegeDepth = PrivilegeDepth.Global }.Apply(cell);
        Assert.Equal(PrivilegeDepth.Global, cell.Status);
        new PrivilegeDepthApplicator() { Clear = true }.Apply(cell);
        Assert.Null(cell.Status);
        // With no depth and no Clear, the tool calls Next. From null that reaches Local, the first
        // allowed depth. Name plays no part in Apply.
        new PrivilegeDepthApplicator() { Name = "Toogle" }.Apply(cell);
        Assert.Equal(PrivilegeDepth.Local, cell.Status);

        var line = new OtherPermissionLine(Privilege("prvExportToExcel", PrivilegeDepth.Global));
        // Only Global is allowed, so Basic is refused and Status stays null. The following Next
        // then gives Global.
        new PrivilegeDepthApplicator() { PrivilegeDepth = PrivilegeDepth.Basic }.Apply(line);
        Assert.Null(line.Status);
        new PrivilegeDepthApplicator() { Name = "Toogle" }.Apply(line);
        Assert.Equal(PrivilegeDepth.Global, line.Status);
    }

    [Fact]
    public void RoleReadsItsNameBusinessUnitAndCustomizableFlag()
    {
        var entity = new Entity("role", Guid.NewGuid());
        var businessUnit = Guid.NewGuid();
        entity["name"] = "Salesperson";
        // Role must read the Id from the reference and the Value from the managed property, not
        // the wrapper objects.
        entity["businessunitid"] = new EntityReference("businessunit", businessUnit);
        entity["iscustomizable"] = new BooleanManagedProperty(false);
        var role = new Role(entity);
        Assert.Equal("Salesperson", role.Name);
        Assert.Equal(businessUnit, role.BusinessUnitId);
        Assert.False(role.iscustomizable);
    }
}
