/*
 * Declares a command contract with a parameterless Execute, alongside everything IExecute
 * requires.
 */
namespace VallaZa.Wpf.Crm2011RoleManager.Commands
{
    using VallaZa.Wpf.Crm2011RoleManager.ViewModels;

    public interface IMergeFromTemplate
        : IExecute
    {
        void Execute();
    }
}
