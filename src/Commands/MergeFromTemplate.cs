/*
 * Runs the IMergeFromTemplate selection exposed by the base class.
 */
namespace VallaZa.Wpf.Crm2011RoleManager.Commands
{
	public class MergeFromTemplate : AbsractFeatureSelectionCommand<IMergeFromTemplate>
	{
		public override void Execute(object parameter)
		{
			Selection.Execute();
		}
	}
}
