using Microsoft.Crm.Sdk.Messages;

namespace VallaZa.Wpf.Crm2011RoleManager.Models
{
    /// <summary>
    /// A depth tool: what a click on a privilege's cell does to it. Clear removes the depth, a
    /// PrivilegeDepth sets that depth, and neither moves to the next depth.
    /// </summary>
    public class PrivilegeDepthApplicator
    {
        public string Name { get; set; }
        public string Image { get; set; }
        public PrivilegeDepth? PrivilegeDepth { get; set; }
        public bool Clear { get; set; }

        /// <summary>
        /// A depth the privilege does not allow leaves the cell as it is.
        /// </summary>
        public void Apply(PermissionCell cell)
        {
            if (Clear)
            {
                cell.Status = null;
            }
            else if (PrivilegeDepth != null)
            {
                if (cell.Supports(PrivilegeDepth))
                {
                    cell.Status = PrivilegeDepth;
                }
            }
            else
            {
                cell.Next();
            }
        }

        /// <summary>
        /// The same, for a privilege that belongs to no entity.
        /// </summary>
        public void Apply(OtherPermissionLine line)
        {
            if (Clear)
            {
                line.Status = null;
            }
            else if (PrivilegeDepth != null)
            {
                if (line.Privilege.CanBe(PrivilegeDepth))
                {
                    line.Status = PrivilegeDepth;
                }
            }
            else
            {
                line.Next();
            }
        }
    }
}
