using VallaZa.Wpf.Crm2011RoleManager.ViewModels;

namespace VallaZa.Wpf.Crm2011RoleManager.Commands
{
	/// <summary>
	/// A connected command that runs a feature of the selected document, enabled only while the
	/// selected document has that feature.
	/// </summary>
	public abstract class AbsractFeatureSelectionCommand<T> : AbsractConnectedCommand
		where T : class, IExecute
	{
		/// <summary>
		/// The selected document as the feature, or null when it has not got it.
		/// </summary>
		public T Selection
		{
			get { return ViewModel.Instance.SelectedDocument as T; }
		}

		public override bool CanExecute(object parameter)
		{
			return base.CanExecute(parameter) && Selection != null;
		}
	}
}
