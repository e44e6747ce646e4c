/*
 * Shows the role picker with multi-select and opens the chosen roles as documents. Each role gets
 * its own single-role document, unless more than one role is picked and bulk mode is chosen; then
 * they share one multi-role document in Add mode.
 */
using System.Collections.Generic;
using VallaZa.Wpf.Crm2011RoleManager.Documents;
using VallaZa.Wpf.Crm2011RoleManager.Models;
using VallaZa.Wpf.Crm2011RoleManager.Windows;

namespace VallaZa.Wpf.Crm2011RoleManager.Commands
{
	public class OpenRole : AbsractConnectedCommand
	{
		public override void Execute(object parameter)
		{
			var rp = new RolePicker();
			rp.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
			rp.Owner = ApplicationData.Instance.MainWindow;
			if (rp.ShowDialog().GetValueOrDefault())
			{
				var roles = rp.DataContext as List<Role>;

				if (roles.Count > 0)
				{
					var showAsSingles = true;
					// A single pick always opens as a single-role document, even when bulk mode is
					// checked.
					if (roles.Count > 1 && rp.Type == RolePickerType.RolePickerTypeEnum.Bulk)
					{
						showAsSingles = false;
					}

					if (showAsSingles)
					{
						foreach (var role in roles)
						{
							ViewModel.Instance.Documents.Add(new SingleRoleDocument(role));
						}
					}
					else
					{
						ViewModel.Instance.Documents.Add(new MultiRoleDocument(roles) { Type = MultiRoleDocument.BulkType.Add });
					}

					if (ViewModel.Instance.SelectedDocument == null && ViewModel.Instance.Documents.Count > 0)
					{
						ViewModel.Instance.SelectedDocument = ViewModel.Instance.Documents[0];
					}
				}
			}
		}
	}
}
