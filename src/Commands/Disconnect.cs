/*
 * Clears the privilege lists, metadata, connection and status that connecting fills, and closes
 * all open documents.
 */
namespace VallaZa.Wpf.Crm2011RoleManager.Commands
{
	public class Disconnect : AbsractConnectedCommand
	{
		public override void Execute(object parameter)
		{
			ViewModel.Instance.EntityPrivileges = null;
			ViewModel.Instance.OtherPrivileges = null;
			ViewModel.Instance.Metadata = null;
			ViewModel.Instance.Connection = null;
			ViewModel.Instance.Status = string.Empty;
			ViewModel.Instance.Documents.Clear();
			ViewModel.Instance.SelectedDocument = null;
		}
	}
}
