/*
 * Defines two picker modes with explicit values; Individual, being 0, is the default value.
 */
namespace VallaZa.Wpf.Crm2011RoleManager.Windows
{
    public enum RolePickerTypeEnum
    {
        Individual = 0,
        Bulk = 1,
    }
}
