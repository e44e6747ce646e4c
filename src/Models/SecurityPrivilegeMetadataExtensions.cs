/*
 * Extension method giving SecurityPrivilegeMetadata the same depth check as Privilege.CanBe: a
 * requested depth is mapped onto the matching CanBe flag of the metadata.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
namespace VallaZa.Wpf.Crm2011RoleManager.Models
{
    /// <summary>
    /// SecurityPrivilegeMetadataExtensions
    /// </summary>
    public static class SecurityPrivilegeMetadataExtensions
    {
        /// <summary>
        /// CanBe
        /// </summary>
        public static bool CanBe(this SecurityPrivilegeMetadata security, PrivilegeDepth? depth)
        {
            // A null depth bypasses every check and yields true.
            if (depth != null)
            {
                if (depth.Value == PrivilegeDepth.Basic)
                {
                    return security.CanBeBasic;
                }
                else if (depth.Value == PrivilegeDepth.Local)
                {
                    return security.CanBeLocal;
                }
                else if (depth.Value == PrivilegeDepth.Deep)
                {
                    return security.CanBeDeep;
                }
                else if (depth.Value == PrivilegeDepth.Global)
                {
                    return security.CanBeGlobal;
                }
            }
            // Reached for null or any depth outside the four checked; e.g.
            // CanBe(PrivilegeDepth.Global) returns security.CanBeGlobal, while CanBe(null) returns
            // true.
            return true;
        }
    }
}
