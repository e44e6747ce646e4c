/*
 * Standalone dialog for choosing bulk or individual handling; Type starts as Individual, and OK
 * sets it from the bulk radio button before closing with a true result.
 */
using System.Windows;

namespace VallaZa.Wpf.Crm2011RoleManager.Windows
{
	public partial class RolePickerType : MahApps.Metro.Controls.MetroWindow
	{
		public enum RolePickerTypeEnum
		{
			Individual = 0,
			Bulk = 1
		}

		public RolePickerType()
		{
			InitializeComponent();
			this.Type = RolePickerTypeEnum.Individual;
		}

		public RolePickerTypeEnum Type { get; set; }

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			if (rbBulk.IsChecked.GetValueOrDefault())
			{
				Type = RolePickerTypeEnum.Bulk;
			}
			else
			{
				Type = RolePickerTypeEnum.Individual;
			}
			DialogResult = true;
		}
	}
}
