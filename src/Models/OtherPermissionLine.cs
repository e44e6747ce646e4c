/*
 * Wraps one privilege as a bindable row. It exposes the privilege's logical name and a readable
 * label, and tracks a nullable depth in Status that Next advances through only the depths the
 * privilege allows. Changes to Status raise PropertyChanged so a bound view can refresh. The label
 * comes from a fixed table of known names. Any other name has a label built from its capital
 * letters, and that label is cached per instance.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace VallaZa.Wpf.Crm2011RoleManager.Models
{
	public class OtherPermissionLine : INotifyPropertyChanged
	{
		/// <summary>
		/// Supplies both the name used for labels and the CanBeBasic/Local/Deep/Global flags that
		/// Next checks.
		/// </summary>
		public Privilege Privilege { get; set; }
		/// <summary>
		/// Per-instance cache filled by NiceIfy, keyed by privilege name, so a derived label is
		/// built at most once per row object.
		/// </summary>
		Dictionary<string, string> displaynames = new Dictionary<string, string>();

		/// <summary>
		/// Replaces the list created by the _roles initializer with a new empty one, so IsComposite
		/// starts out false.
		/// </summary>
		public OtherPermissionLine(Privilege p)
		{
			Privilege = p;
			Roles = new List<string>();
		}


		public string LogicalName  
		{
			get
			{
				return Privilege.Name;
			}
		}

		public string DisplayName
		{
			get
			{
				// Names listed here get a fixed label; every other name falls through to NiceIfy.
				switch(Privilege.Name)
				{
					case "prvPublishRSReport":
						return "Reporting Services Reports";
					case "prvBulkDelete":
						return "Bulk Delete";
					case "prvDeleteAuditPartitions":
						return "Delete Audit Partitions";
					case "prvAdminFilter":
						return "Manage User Synchronization Filters";
					case "prvPromoteToAdmin":
						return "Promote User to Microsoft Dynamics CRM User Administrator Role";
					case "prvPublishDuplicateRule":
						return "Publish Duplicate Detection Rules";
					case "prvCreateOrgEmailTemplates":
						return "Publish E-mail Templates";
					case "prvPublishOrgMailMergeTemplate":
						return "Publish Mail Merge Templates to Organization";
					case "prvPublishOrgReport":
						return "Publish Reports";
					case "prvTurnDevErrorsOnOff":
						return "Turn On Tracing";
					case "prvReadRecordAuditHistory":
						return "View Audit History";
					case "prvReadAuditPartitions":
						return "View Audit Partitions";
					case "prvReadAuditSummary":
						return "View Audit Summary";
					case "prvConfigureInternetMarketing":
						return "Configure Internet Marketing module";
					case "prvAllowQuickCampaign":
						return "Create Quick Campaign";
					case "prvUseInternetMarketing":
						return "Use internet marketing module";
					case "prvOverridePriceEngineInvoice":
						return "Override Invoice Pricing";
					case "prvOverridePriceEngineOrder":
						return "Override Order Pricing";
					case "prvOverridePriceEngineQuote":
						return "Override Quote Pricing";
					case "prvOverridePriceEngineOpportunity":
						return "Override Opportunity Pricing";
					case "prvQOIOverrideDelete":
						return "Override Quote Order Invoice Delete";
					case "prvPublishArticle":
						return "Publish Articles";
					case "prvActOnBehalfOfAnotherUser":
						return "Act on Behalf of Another User";
					case "prvApproveRejectEmailAddress":
						return "Approve Email Addresses for Users or Queues";
					case "prvAssignManager":
						return "Assign manager for a user";
					case "prvAssignTerritory":
						return "Assign Territory to User";
					case "prvBulkEdit":
						return "Bulk Edit";
					case "prvAddressBook":
						return "CRM Address Book";
					case "prvDisableBusinessUnit":
						return "Enable or Disable a Business Unit";
					case "prvDisableUser":
						return "Enable or Disable User";
					case "prvExportToExcel":
						return "Export to Excel";
					case "prvGoMobile":
						return "Go Mobile";
					case "prvGoOffline":
						return "Go Offline";
					case "prvLanguageSettings":
						return "Language Settings";
					case "prvMailMerge":
						return "Mail Merge";
					case "prvMerge":
						return "Merge";
					case "prvOverrideCreatedOnCreatedBy":
						return "Override Created on or Created by for Records during Data Import";
					case "prvRollupGoal":
						return "Perform in sync rollups on goals";
					case "prvPrint":
						return "Print";
					case "prvReadLicense":
						return "Read License info";
					case "prvReparentBusinessUnit":
						return "Reparent Business Unit";
					case "prvReparentTeam":
						return "Reparent team";
					case "prvReparentUser":
						return "Reparent user";
					case "prvSendAsUser":
						return "Send Email as Another User";
					case "prvSendInviteForLive":
						return "Send Invitation";
					case "prvSyncToOutlook":
						return "Sync to Outlook";
					case "prvWriteBusinessClosureCalendar":
						return "Update Business Closures";
					case "prvWebMailMerge":
						return "Web Mail Merge";
					case "prvBrowseAvailability":
						return "Browse Availability";
					case "prvCreateOwnCalendar":
						return "Create own calendar";
					case "prvDeleteOwnCalendar":
						return "Delete own calendar";
					case "prvReadOwnCalendar":
						return "Read own calendar";
					case "prvSearchAvailability":
						return "Search Availability";
					case "prvWriteOwnCalendar":
						return "Write own calendar";
					case "prvWorkflowExecution":
						return "Execute Workflow Job";
					case "prvExportCustomization":
						return "Export Customizations";
					case "prvImportCustomization":
						return "Import Customizations";
					case "prvISVExtensions":
						return "ISV Extensions";
					case "prvAppendConstraint":
						return "Modify Customization constraints";
					case "prvPublishCustomization":
						return "Publish Customizations";
					default:
						return NiceIfy(Privilege.Name);
				}
			}
				
		}


		/// <summary>
		/// Splits a "prv"-prefixed name into words, e.g. "prvReadFoo" becomes "ReadFoo" after the
		/// prefix, then " Read Foo", then "Read Foo" after trimming; a name without that prefix is
		/// cached and returned as an empty string.
		/// </summary>
		private string NiceIfy(string name)
		{
			if (displaynames.ContainsKey(name)) return displaynames[name];

			string ret = string.Empty;
			if (name.StartsWith("prv"))
			{
				// Starts at index 3 to drop the three-letter prefix.
				for(int i = 3; i < name.Length;i++)
				{
					// Each capital gets its own leading space, so runs of capitals split letter by
					// letter: "prvQOIDelete" gives "Q O I Delete".
					if (char.IsUpper(name, i)) ret += " ";
					ret += name[i];
				}
			}
            // Trim removes the space added before the first capital.
            displaynames[name] = ret.Trim();
            return displaynames[name];
		}


		public bool IsComposite
		{
			get
			{
				// True as soon as the list holds at least one entry.
				return Roles.Count > 0;
			}
		}

		List<string> _roles = new List<string>();
		public List<string> Roles
		{
			get
			{
				return _roles;
			}
			set
			{
				_roles = value;
			}
		}


		/// <summary>
		/// Null means no depth is assigned.
		/// </summary>
		PrivilegeDepth? _Status = null;
        public PrivilegeDepth? Status
        {
			get
			{
				return _Status;
			}
			set
			{
				// Assigning the current value raises no event.
				if (_Status != value)
				{
					this._Status = value;
					RaisePropertyChanged("Status");
				}
			}
        }


		#region PropertyChanged Members

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public void RaisePropertyChanged(string s)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(s));
		}
		#endregion

		/// <summary>
		/// Moves Status to the next depth the privilege supports, in the order Basic, Local, Deep,
		/// Global, then back to null. For example, from null with CanBeBasic false but CanBeLocal
		/// true, -1 is not less than 0 for Basic, but -1 &lt; Local, so Status becomes Local. From
		/// Global no branch matches, so Status becomes null.
		/// </summary>
		public void Next()
		{
			// -1 stands for null so that every comparison below treats "unset" as lower than any
			// depth.
			int next = Status.HasValue ? (int)Status.Value : -1;

			if (next < 0 && Privilege.CanBeBasic) next = (int)PrivilegeDepth.Basic;
			else if (next < (int)PrivilegeDepth.Local && Privilege.CanBeLocal) next = (int)PrivilegeDepth.Local;
			else if (next < (int)PrivilegeDepth.Deep && Privilege.CanBeDeep) next = (int)PrivilegeDepth.Deep;
			else if (next < (int)PrivilegeDepth.Global && Privilege.CanBeGlobal) next = (int)PrivilegeDepth.Global;
			else next = -1;

			// Maps the -1 sentinel back to null, which raises PropertyChanged like any other
			// change.
			if (next == -1) Status = null;
			else { Status =(PrivilegeDepth) next; }

		}


	}
}
