/*
 * Plain data holder for one entity row of permissions: its names, two flags and one PermissionCell
 * for each of the nine privilege kinds from Create to Reparent.
 */
namespace VallaZa.Wpf.Crm2011RoleManager.Models
{
    public class EntityPermissionLine
    {
        #region Properties
        public string LogicalName { get; set; }
        public string DisplayName { get; set; }
        public bool UserOwned { get; set; }
        public bool IsCustom { get; set; }
        /// <summary>
        /// Each of the nine cells below starts as null after the parameterless constructor and
        /// stays null until a caller assigns it.
        /// </summary>
        public PermissionCell Create { get; set; }
        public PermissionCell Read { get; set; }
        public PermissionCell Write { get; set; }
        public PermissionCell Delete { get; set; }
        public PermissionCell Append { get; set; }
        public PermissionCell AppendTo { get; set; }
        public PermissionCell Assign { get; set; }
        public PermissionCell Share { get; set; }
        public PermissionCell Reparent { get; set; }
        #endregion

        public EntityPermissionLine() { }
    }
}
