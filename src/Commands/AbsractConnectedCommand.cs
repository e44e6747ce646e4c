namespace VallaZa.Wpf.Crm2011RoleManager.Commands
{
	/// <summary>
	/// A command that needs a connection.
	/// </summary>
	public abstract class AbsractConnectedCommand : AbsractCommand
	{
		public override bool CanExecute(object parameter)
		{
			return ViewModel.Instance.Connection != null;
		}
	}
}
