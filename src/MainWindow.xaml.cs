using System.Windows;
using System.Windows.Input;
using VallaZa.Wpf.Crm2011RoleManager.Models;

namespace VallaZa.Wpf.Crm2011RoleManager
{
	public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
	{
		public MainWindow()
		{
			// Dialogs are owned by this window.
			ApplicationData.Instance.MainWindow = this;
			InitializeComponent();
			DataContext = ViewModel.Instance;
		}

		/// <summary>
		/// Applies the selected depth tool to the clicked entity cell or other privilege.
		/// </summary>
		private void Cell_Click(object sender, MouseButtonEventArgs e)
		{
			var applicator = ViewModel.Instance.SelectedPrivilegeDepthApplicator;
			var item = (sender as FrameworkElement).DataContext;
			if (item is PermissionCell)
			{
				applicator.Apply(item as PermissionCell);
			}
			else if (item is OtherPermissionLine)
			{
				applicator.Apply(item as OtherPermissionLine);
			}
		}
	}
}
