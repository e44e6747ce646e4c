/*
 * Declares a command contract with a parameterless Execute and a get-only ReadOnly flag, alongside
 * IExecute.
 */
namespace VallaZa.Wpf.Crm2011RoleManager.Commands
{
    using VallaZa.Wpf.Crm2011RoleManager.ViewModels;

    public interface ISave
        : IExecute
    {
        void Execute();
        
        bool ReadOnly { get; }
    }
}
