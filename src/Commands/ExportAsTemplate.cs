/*
 * Runs the IExportAsTemplate selection exposed by the base class.
 */
namespace VallaZa.Wpf.Crm2011RoleManager.Commands
{
	public class ExportAsTemplate : AbsractFeatureSelectionCommand<IExportAsTemplate>
	{
		public override void Execute(object parameter)
		{
			Selection.Execute();
		}
	}
}
