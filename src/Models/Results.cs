/*
 * Container for one result set: a title plus lists of entity and other permission lines, both null
 * until assigned.
 */
using System.Collections.Generic;

namespace VallaZa.Wpf.Crm2011RoleManager.Models
{
    public class Results
    {
        #region Properties
        public List<EntityPermissionLine> Entities { get; set; }
        public List<OtherPermissionLine> Others { get; set; }
        public string Title { get; set; }
        #endregion

        public Results() { }
    }
}
