namespace VallaZa.Wpf.Crm2011RoleManager.Commands
{
	public class Close : AbsractCommand
	{
		public override bool CanExecute(object parameter)
		{
			return ViewModel.Instance.SelectedDocument != null;
		}

		/// <summary>
		/// Closes the selected document and selects the first one left, if any.
		/// </summary>
		public override void Execute(object parameter)
		{
			ViewModel.Instance.Documents.Remove(ViewModel.Instance.SelectedDocument);
			ViewModel.Instance.SelectedDocument = ViewModel.Instance.Documents.Count > 0 ? ViewModel.Instance.Documents[0] : null;
		}
	}
}
