/*
 * Dialog that lists customizable roles for selection. On load it queries the organization service
 * on a background worker while the adorner shows progress, then fills the list sorted by name. OK
 * or a double-click stores the selected roles as a List<Role> in DataContext and closes with a
 * true result; callers read DataContext and Type afterwards. The type panel is shown only while
 * more than one role is selected.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xrm.Client.Services;
using VallaZa.Wpf.Common.Controls;
using VallaZa.Wpf.Common.WebAPI;
using VallaZa.Wpf.Crm2011RoleManager.Models;

namespace VallaZa.Wpf.Crm2011RoleManager.Windows
{
	public partial class RolePicker : MahApps.Metro.Controls.MetroWindow
	{
		public SelectionMode SelectionMode
		{
			get { return lbRoles.SelectionMode; }
			set { lbRoles.SelectionMode = value; }
		}

		public RolePicker()
		{
			InitializeComponent();
			Icon = Application.Current.MainWindow.Icon;

			this.Loaded += RolePicker_Loaded;

			lbRoles.SelectionChanged += lbRoles_SelectionChanged;
		}

		private void lbRoles_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (lbRoles.SelectedItems.Count > 1)
			{
				gType.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				gType.Visibility = System.Windows.Visibility.Collapsed;
			}
		}

		void RolePicker_Loaded(object sender, RoutedEventArgs e)
		{
			ac.IsAdornerVisible = true;
			var worker = new BackgroundWorker();
			worker.DoWork += bg_DoWork;
			worker.RunWorkerCompleted += bg_RunWorkerCompleted;
			worker.RunWorkerAsync();
		}

		void bg_DoWork(object sender, DoWorkEventArgs e)
		{
			var cs = Microsoft.Xrm.Client.CrmConnection.Parse(ViewModel.Instance.ConnectionString);
			var crm = new Microsoft.Xrm.Client.Services.OrganizationService(cs);

			var qe = new Microsoft.Xrm.Sdk.Query.QueryExpression("role")
			{
				ColumnSet = new Microsoft.Xrm.Sdk.Query.ColumnSet("roleid", "name", "businessunitid", "iscustomizable")
			};
			// Only roles with no parent role are listed, and of those only the customizable ones.
			qe.Criteria.AddCondition("parentroleid", Microsoft.Xrm.Sdk.Query.ConditionOperator.Null);
			qe.Criteria.AddCondition("iscustomizable", Microsoft.Xrm.Sdk.Query.ConditionOperator.Equal, true);

			e.Result = crm.Execute<Microsoft.Xrm.Sdk.Messages.RetrieveMultipleResponse>(new Microsoft.Xrm.Sdk.Messages.RetrieveMultipleRequest() { Query = qe });
		}

		void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Unhooking Loaded stops the query from running again if the window is loaded a second
			// time.
			this.Loaded -= RolePicker_Loaded;
			ac.IsAdornerVisible = false;

			if (e.Error == null)
			{
				var results = e.Result as Microsoft.Xrm.Sdk.Messages.RetrieveMultipleResponse;

				var roles = new List<Role>();
				foreach (var entity in results.EntityCollection.Entities)
				{
					roles.Add(new Role(entity));
				}

				lbRoles.ItemsSource = roles.OrderBy(f => f.Name).ToList();
			}
			else
			{
				ErrorDialog.Open(this, new ErrorReportData("Error Loading Roles", e.Error), true);
			}
		}

		private void ListBoxItem_DoubleClick(object sender, MouseButtonEventArgs mouseButtonEventArgs)
		{
			OK_Click(null, null);
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			// With nothing selected, OK does nothing and the dialog stays open, so a true result
			// always comes with at least one role.
			if (lbRoles.SelectedItem != null)
			{
				this.DataContext = lbRoles.SelectedItems.Cast<Role>().ToList();

				DialogResult = true;
			}
		}

		/// <summary>
		/// Callers read this after the dialog closes; anything but a checked bulk button, including
		/// an unset one, counts as Individual.
		/// </summary>
		public RolePickerType.RolePickerTypeEnum Type
		{
			get
			{
				if (rbBulk.IsChecked.GetValueOrDefault())
				{
					return RolePickerType.RolePickerTypeEnum.Bulk;
				}
				else
				{
					return RolePickerType.RolePickerTypeEnum.Individual;
				}
			}
		}
	}
}
