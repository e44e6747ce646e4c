/*
 * Runs the IMergeFromRoles selection exposed by the base class.
 */
namespace VallaZa.Wpf.Crm2011RoleManager.Commands
{
	public class MergeFromRoles : AbsractFeatureSelectionCommand<IMergeFromRoles>
	{
		public override void Execute(object parameter)
		{
			Selection.Execute();
		}
	}
}
