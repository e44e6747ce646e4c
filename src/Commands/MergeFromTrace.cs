/*
 * Runs the IMergeFromTrace selection exposed by the base class.
 */
namespace VallaZa.Wpf.Crm2011RoleManager.Commands
{
	public class MergeFromTrace : AbsractFeatureSelectionCommand<IMergeFromTrace>
	{
		public override void Execute(object parameter)
		{
			Selection.Execute();
		}
	}
}
