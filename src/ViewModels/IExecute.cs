namespace VallaZa.Wpf.Crm2011RoleManager.ViewModels
{
    /// <summary>
    /// Marks a feature of a document that a command runs on the selected document.
    /// </summary>
    public interface IExecute
    {
    }
}
