/*
 * Connects the app to a CRM organization and loads what the role editor needs. A ConnectionString
 * parameter is used as it is; otherwise a connection dialog is shown, prefilled from the first
 * recent item unless a string parameter was passed. After connecting, it loads entity metadata and
 * the full privilege set, then splits the privileges into those listed by entities and the rest. A
 * failure runs the Disconnect command to clear partial state and reports the error.
 */
using System;
using System.Linq;
using Microsoft.Xrm.Client.Services;
using VallaZa.Wpf.Common.Controls;
using VallaZa.Wpf.Common.WebAPI;
using VallaZa.Wpf.Crm2011;
using VallaZa.Wpf.Crm2011RoleManager.Models;

namespace VallaZa.Wpf.Crm2011RoleManager.Commands
{
	public class Connect : AbsractCommand
	{
		/// <summary>
		/// Declared async so the awaited service calls don't block the UI thread; everything after
		/// the connection is chosen runs inside the try below.
		/// </summary>
		public async override void Execute(object parameter)
		{
			ConnectionString connection = null;
			if (parameter != null && parameter is ConnectionString)
			{
				connection = (ConnectionString)parameter;
			}

			if (connection == null)
			{
				// Show the connection dialog
				ConnectionStringBuilder connectionStringBuilder = null;
				// A non-string parameter, including null, prefills the dialog from the first
				// recent item when one exists.
				if (parameter == null || !(parameter is string))
				{
					if (ViewModel.Instance.RecentItems.Source.Count > 0)
					{
						// Use the 1st connection string from the recent items
						connectionStringBuilder = new ConnectionStringBuilder(ViewModel.Instance.RecentItems.Source[0].connection);
					}
					else
					{
						connectionStringBuilder = new ConnectionStringBuilder();
					}
				}
				else
				{
					// A text parameter asks for an empty dialog.
					connectionStringBuilder = new ConnectionStringBuilder();
				}

				connectionStringBuilder.Owner = ApplicationData.Instance.MainWindow;

				if (connectionStringBuilder.ShowDialog().GetValueOrDefault())
				{
					connection = connectionStringBuilder.ConnectionString;
				}
				else
				{
					ViewModel.Instance.Status = "CRM Connection Cancelled";
				}
			}

			if (connection != null)
			{
				try
				{
					// This is recorded before the attempt, so a connection that later fails still
					// appears in the recent items.
					ViewModel.Instance.RecentItems.Opened(connection.ServerUrl, connection);

					ViewModel.Instance.IsBusy = true;
					ViewModel.Instance.Status = "Connecting...";

					var cs = Microsoft.Xrm.Client.CrmConnection.Parse(connection.GetOrganizationCrmConnectionString());
					var crm = new Microsoft.Xrm.Client.Services.OrganizationService(cs);

					ViewModel.Instance.Status = "Connecting... Loading Basic Metadata";
					await MetadataCache.LoadAllEntities(connection.OrganizationServiceUrl, crm);

					ViewModel.Instance.Status = "Connecting... Loading Privilege Sets";
					var privilegeSetResponse = await crm.ExecuteAsync<Microsoft.Crm.Sdk.Messages.RetrievePrivilegeSetResponse>(new Microsoft.Crm.Sdk.Messages.RetrievePrivilegeSetRequest());
					var ps = privilegeSetResponse.EntityCollection.Entities;
					var privileges = ps.Select(f => new Privilege(f)).ToList();

					ViewModel.Instance.Status = "Connecting... Loading Privileges";
                    ViewModel.Instance.Metadata = await crm.ExecuteAsync<Microsoft.Xrm.Sdk.Messages.RetrieveAllEntitiesResponse>(new Microsoft.Xrm.Sdk.Messages.RetrieveAllEntitiesRequest()
					{
						EntityFilters = Microsoft.Xrm.Sdk.Metadata.EntityFilters.Privileges,
						RetrieveAsIfPublished = true
					});

					var privilegeSetIds = privileges.Select(f => f.Id).ToArray();

					var entityMetadataPrivilegeIds = ViewModel.Instance.Metadata.EntityMetadata.SelectMany(f => f.Privileges).Select(f => f.PrivilegeId).Distinct().ToArray();
					// These are ids in the privilege set that no entity's metadata lists; Except
					// also drops duplicates.
					var otherPrivilegeIds = privilegeSetIds.Except(entityMetadataPrivilegeIds).ToArray();

					// Join keeps the privilege-set order, and since both id arrays hold no
					// duplicates, the join itself never repeats a privilege.
					ViewModel.Instance.EntityPrivileges = privileges.Join(entityMetadataPrivilegeIds, a => a.Id, b => b, (a, b) => a).ToList();
					ViewModel.Instance.OtherPrivileges = privileges.Join(otherPrivilegeIds, a => a.Id, b => b, (a, b) => a).ToList();
					// Connection is set only after the metadata and both privilege lists are
					// stored.
					ViewModel.Instance.Connection = connection;

					ViewModel.Instance.Status = "CRM Connected: " + connection.ServerUrl;
				}
				catch (Exception e)
				{
					// This clears any metadata or privilege lists already stored before the
					// failure.
					ViewModel.Instance.Commands.Commands["Disconnect"].Execute(null);
					ViewModel.Instance.Status = "CRM Connection Failed";

					// An unresolvable host name shows only the inner network message; other web
					// errors show the outer message, and anything else shows the full exception.
					if (e.InnerException is System.Net.WebException && (e.InnerException as System.Net.WebException).Message.Contains("remote name could not be resolved"))
					{
						ErrorDialog.Open(ApplicationData.Instance.MainWindow, new ErrorReportData("CRM Connection Failed", e.InnerException.Message), true);
					}
					else if (e.InnerException is System.Net.WebException)
					{
						ErrorDialog.Open(ApplicationData.Instance.MainWindow, new ErrorReportData("CRM Connection Failed", e.Message), true);
					}
					else
					{
						ErrorDialog.Open(ApplicationData.Instance.MainWindow, new ErrorReportData("CRM Connection Failed", e), true);
					}
				}
				finally
				{
					// Runs on success and failure alike so the UI never stays busy.
					ViewModel.Instance.IsBusy = false;
					ViewModel.Instance.RefreshCommands();
				}
			}
		}
	}
}
