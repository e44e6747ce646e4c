/*
 * Asks for a role name and, when one is entered, creates the role on a background worker so the UI
 * thread isn't blocked. The worker finds the caller's business unit with WhoAmI, creates a role
 * record with an id generated here, and hands back a Role model. The completion handler opens that
 * model as a document or shows the error.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Microsoft.Xrm.Client.Services;
using VallaZa.Wpf.Common.Controls;
using VallaZa.Wpf.Common.WebAPI;
using VallaZa.Wpf.Crm2011RoleManager.Documents;
using VallaZa.Wpf.Crm2011RoleManager.Models;

namespace VallaZa.Wpf.Crm2011RoleManager.Commands
{
	public class NewRole : AbsractConnectedCommand
	{
		public override void Execute(object parameter)
		{
			var roleName = InputDialog.Open(Application.Current.MainWindow, "Role Name", "Enter the name for the role");
			if (!string.IsNullOrEmpty(roleName))
			{
				var worker = new BackgroundWorker();
				worker.DoWork += bg_DoWork;
				worker.RunWorkerCompleted += bg_RunWorkerCompleted;
				worker.RunWorkerAsync(roleName);
			}
		}

		void bg_DoWork(object sender, DoWorkEventArgs e)
		{
			var cs = Microsoft.Xrm.Client.CrmConnection.Parse(ViewModel.Instance.ConnectionString);
			var crm = new Microsoft.Xrm.Client.Services.OrganizationService(cs);

			var me = crm.Execute<Microsoft.Crm.Sdk.Messages.WhoAmIResponse>(new Microsoft.Crm.Sdk.Messages.WhoAmIRequest());

			var role = new Microsoft.Xrm.Sdk.Entity("role");
			role.Id = Guid.NewGuid();
			role.Attributes.Add("roleid", role.Id);
			role.Attributes.Add("name", e.Argument.ToString());
			role.Attributes.Add("businessunitid", new Microsoft.Xrm.Sdk.EntityReference("businessunit", me.BusinessUnitId));
			crm.Create(role);

			// This is added only after Create, so iscustomizable is not sent to the server, but
			// the returned Role model sees the role as customizable.
			role.Attributes.Add("iscustomizable", new Microsoft.Xrm.Sdk.BooleanManagedProperty(true));

			e.Result = new Role(role);
		}

		void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error == null)
			{
				ViewModel.Instance.Documents.Add(new SingleRoleDocument(e.Result as Role));
				// The new document is selected only when nothing was selected, so an existing
				// selection is kept.
				if (ViewModel.Instance.SelectedDocument == null)
				{
					ViewModel.Instance.SelectedDocument = ViewModel.Instance.Documents[0];
				}
			}
			else
			{
				ErrorDialog.Open(ApplicationData.Instance.MainWindow, new ErrorReportData("New Role Failed", e.Error), true);
			}
		}
	}
}
