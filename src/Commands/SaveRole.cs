/*
 * Saves through the ISave selection, and stays disabled whenever that selection reports ReadOnly.
 */
namespace VallaZa.Wpf.Crm2011RoleManager.Commands
{
	public class SaveRole : AbsractFeatureSelectionCommand<ISave>
	{
		public override bool CanExecute(object parameter)
		{
			return base.CanExecute(parameter) && !Selection.ReadOnly;
		}

		public override void Execute(object parameter)
		{
			Selection.Execute();
		}
	}
}
