/*
 * Loads one role's privileges on a background worker and turns the response into entity permission
 * cells and other privilege lines through CreateLines, which the user can then change. Saving
 * sends the privileges built from those cells and lines in one ReplacePrivilegesRole request.
 * Template export writes the cells and lines that have a depth to XML. The three merges (template
 * file, other roles, server trace) each gather name and depth pairs and hand them to Raise, which
 * only ever deepens a privilege and never lowers or clears one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Serialization;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Win32;
using Microsoft.Xrm.Client;
using Microsoft.Xrm.Client.Services;
using VallaZa.MSCRM2011.General.Extensions;
using VallaZa.Wpf.Common.Controls;
using VallaZa.Wpf.Common.WebAPI;
using VallaZa.Wpf.Crm2011RoleManager.Commands;
using VallaZa.Wpf.Crm2011RoleManager.Models;
using VallaZa.Wpf.Crm2011RoleManager.Windows;

namespace VallaZa.Wpf.Crm2011RoleManager.Documents
{
    /// <summary>
    /// Represents the document contents that should appear when modifying one role: its
    /// privileges can be saved, exported as a template and raised by merges.
    /// </summary>
    public class SingleRoleDocument : BaseDocument, ISave, IExportAsTemplate, IMergeFromTemplate, IMergeFromRoles, IMergeFromTrace
    {
        #region Public Properties

        /// <summary>
        /// Get the role being managed
        /// </summary>
        public Role Role { get; private set; }

        /// <summary>
        /// Get the Title of this document
        /// </summary>
        public override string Title
        {
            get { return Role.Name; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// The role's privileges load off the UI thread while the document is busy.
        /// </summary>
        public SingleRoleDocument(Role role)
        {
            Role = role;
            ToolTipList = new List<string>() { role.Name };
            // Set before the worker starts so the busy overlay shows at once;
            // bg_RunWorkerCompleted clears it on success and on failure alike.
            IsBusy = true;

            var bg = new BackgroundWorker();
            bg.DoWork += bg_DoWork;
            bg.RunWorkerCompleted += bg_RunWorkerCompleted;
            // The role travels as the worker argument and is read back in bg_DoWork; a
            // BackgroundWorker started from the UI thread raises RunWorkerCompleted on that
            // thread, so the handler may set bound properties.
            bg.RunWorkerAsync(role);
        }
        #endregion

        #region Data Load Events

        private void bg_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread with its own service; an exception here reaches
            // bg_RunWorkerCompleted as e.Error rather than being thrown.
            var crm = new OrganizationService(CrmConnection.Parse(ViewModel.Instance.ConnectionString));
            e.Result = crm.Execute<RetrieveRolePrivilegesRoleResponse>(new RetrieveRolePrivilegesRoleRequest
                {
                    RoleId = (e.Argument as Role).Id
                });
        }

        private void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsBusy = false;
            // e.Result is read only when there is no error, because reading it after a failure
            // throws.
            if (e.Error == null)
            {
                var lines = CreateLines(e.Result as RetrieveRolePrivilegesRoleResponse);
                this.Others = lines.Others;
                this.Entities = lines.Entities;
                this.Status = "Permissions Loaded";
            }
            else
            {
                Status = "Permissions Loading Failed";
                ErrorDialog.Open(ApplicationData.Instance.MainWindow, new ErrorReportData("Role Loading Failed", e.Error), true);
            }
        }
        #endregion

        #region Save Events

        /// <summary>
        /// A role that is not customizable cannot be saved, nor one whose privileges have not
        /// loaded, as the save would remove them all.
        /// </summary>
        bool ISave.ReadOnly { get { return !Role.iscustomizable || Others == null; } }

        /// <summary>
        /// The role's privileges become exactly those that have a depth here.
        /// </summary>
        async void ISave.Execute()
        {
            Status = "Saving...";
            var privileges = new List<RolePrivilege>();
            foreach (var c in PermissionCells)
            {
                // AddNotNull leaves out cells for which RolePrivilegeFromCell gives null, so they
                // are not in the replacement.
                privileges.AddNotNull(RolePrivilegeFromCell(Role, c));
            }
            foreach (var l in Others.Where(f => f.Status != null))
            {
                // Non-entity privileges are granted in the role's own business unit at the depth
                // chosen on the line.
                privileges.Add(new RolePrivilege(l.Status.Value, l.Privilege.Id, Role.BusinessUnitId));
            }

            try
            {
                var crm = new OrganizationService(CrmConnection.Parse(ViewModel.Instance.ConnectionString));
                // ReplacePrivilegesRole swaps the role's whole privilege set for this list rather
                // than adding to it, so a privilege absent from the list is taken from the role.
                await crm.ExecuteAsync<ReplacePrivilegesRoleResponse>(new ReplacePrivilegesRoleRequest
                    {
                        RoleId = Role.Id,
                        Privileges = privileges.ToArray()
                    });

                Status = "Save Complete";
                // The dirty marker is hidden only after the server accepted the replacement.
                IsDirty = Visibility.Hidden;
            }
            catch
            {
                // A failure only changes the status; the dirty marker and the edits stay, so the
                // save can be tried again.
                Status = "Save Failed";
            }
        }
        #endregion

        #region Template and Merge Events

        /// <summary>
        /// Writes every privilege that has a depth to a template file.
        /// </summary>
        void IExportAsTemplate.Execute()
        {
            var dialog = new SaveFileDialog() { Filter = "Template (*.xml)|*.xml", FileName = Role.Name + ".xml" };
            if (!dialog.ShowDialog(ApplicationData.Instance.MainWindow).GetValueOrDefault())
            {
                return;
            }

            // Entity cells come first, named by their metadata, then other lines, named by
            // privilege; entries without a depth are left out, so the count in the status is the
            // number of privileges written.
            var nodes = PermissionCells.Where(f => f.Status != null).Select(f => new PermissionNode() { Name = f.Metadata.Name, Level = f.Status.Value })
                .Concat(Others.Where(f => f.Status != null).Select(f => new PermissionNode() { Name = f.Privilege.Name, Level = f.Status.Value }))
                .ToList();
            try
            {
                using (var stream = File.Create(dialog.FileName))
                {
                    new XmlSerializer(typeof(PermissionNodeSerializationHelper)).Serialize(stream, new PermissionNodeSerializationHelper(nodes));
                }
                Status = "Template Exported: " + nodes.Count + " privileges";
            }
            catch (Exception e)
            {
                ErrorDialog.Open(ApplicationData.Instance.MainWindow, new ErrorReportData("Export Failed", e), true);
            }
        }

        /// <summary>
        /// Raises each privilege of a template file to at least the template's depth.
        /// </summary>
        void IMergeFromTemplate.Execute()
        {
            var dialog = new OpenFileDialog() { Filter = "Template (*.xml)|*.xml|All Files (*.*)|*.*" };
            if (!dialog.ShowDialog(ApplicationData.Instance.MainWindow).GetValueOrDefault())
            {
                return;
            }

            try
            {
                PermissionNodeSerializationHelper template;
                using (var stream = File.OpenRead(dialog.FileName))
                {
                    template = (PermissionNodeSerializationHelper)new XmlSerializer(typeof(PermissionNodeSerializationHelper)).Deserialize(stream);
                }
                // Raise counts distinct names, so a template of 10 nodes, 3 of them already held
                // at that depth or deeper, reports at most 7.
                Status = "Merged from Template: " + Raise(template.Nodes.Select(f => new KeyValuePair<string, PrivilegeDepth>(f.Name, f.Level))) + " privileges raised";
            }
            catch (Exception e)
            {
                // A file that is not a template fails in Deserialize and lands here before
                // anything is raised.
                ErrorDialog.Open(ApplicationData.Instance.MainWindow, new ErrorReportData("Merge from Template Failed", e), true);
            }
        }

        /// <summary>
        /// Raises each privilege to at least the depth that the picked roles give it.
        /// </summary>
        async void IMergeFromRoles.Execute()
        {
            var rp = new RolePicker();
            rp.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
            rp.Owner = ApplicationData.Instance.MainWindow;
            if (!rp.ShowDialog().GetValueOrDefault())
            {
                return;
            }

            IsBusy = true;
            try
            {
                var crm = new OrganizationService(CrmConnection.Parse(ViewModel.Instance.ConnectionString));
                // Maps privilege id to name for the privileges the view model holds; ToDictionary
                // throws if an id is in both lists.
                var names = ViewModel.Instance.EntityPrivileges.Concat(ViewModel.Instance.OtherPrivileges).ToDictionary(f => f.Id, f => f.Name);
                var privileges = new List<KeyValuePair<string, PrivilegeDepth>>();
                // After the dialog closes, its DataContext holds the picked roles.
                foreach (var role in rp.DataContext as List<Role>)
                {
                    // Roles are fetched one at a time; each await resumes on the UI thread, so
                    // Raise later changes the cells there.
                    var response = await crm.ExecuteAsync<RetrieveRolePrivilegesRoleResponse>(new RetrieveRolePrivilegesRoleRequest
                        {
                            RoleId = role.Id
                        });
                    // Privileges whose id is not in names are dropped; a name may appear once per
                    // role, and because Raise only deepens, the deepest supported depth wins
                    // whatever the order.
                    privileges.AddRange(response.RolePrivileges.Where(f => names.ContainsKey(f.PrivilegeId))
                        .Select(f => new KeyValuePair<string, PrivilegeDepth>(names[f.PrivilegeId], f.Depth)));
                }
                Status = "Merged from Roles: " + Raise(privileges) + " privileges raised";
            }
            catch (Exception e)
            {
                ErrorDialog.Open(ApplicationData.Instance.MainWindow, new ErrorReportData("Merge from Roles Failed", e), true);
            }
            finally
            {
                // Cleared in finally so a failed request does not leave the document busy.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Raises each privilege that a server trace reports as missing to at least the depth it
        /// required, from lines such as "SecLib::CheckPrivilege failed. User: ..., PrivilegeName:
        /// prvReadAccount, PrivilegeId: ..., Required Depth: Basic, ...".
        /// </summary>
        void IMergeFromTrace.Execute()
        {
            var dialog = new OpenFileDialog() { Filter = "Trace Files (*.log)|*.log|All Files (*.*)|*.*" };
            if (!dialog.ShowDialog(ApplicationData.Instance.MainWindow).GetValueOrDefault())
            {
                return;
            }

            try
            {
                var privileges = new List<KeyValuePair<string, PrivilegeDepth>>();
                foreach (var line in File.ReadLines(dialog.FileName).Where(f => f.Contains("SecLib::CheckPrivilege failed.")))
                {
                    // For "PrivilegeName: prvReadAccount, PrivilegeId: ..., Required Depth:
                    // Basic," group 1 is prvReadAccount and group 2 is Basic; lines without both
                    // fields in that order are skipped.
                    var match = Regex.Match(line, @"PrivilegeName: (\w+),.*Required Depth: (\w+)");
                    if (match.Success)
                    {
                        // Enum.Parse throws on a depth word that is not a PrivilegeDepth name,
                        // which sends the whole merge to the error dialog before Raise runs, so
                        // nothing is raised.
                        privileges.Add(new KeyValuePair<string, PrivilegeDepth>(match.Groups[1].Value, (PrivilegeDepth)Enum.Parse(typeof(PrivilegeDepth), match.Groups[2].Value)));
                    }
                }
                Status = "Merged from Trace: " + Raise(privileges) + " privileges raised";
            }
            catch (Exception e)
            {
                ErrorDialog.Open(ApplicationData.Instance.MainWindow, new ErrorReportData("Merge from Trace Failed", e), true);
            }
        }

        /// <summary>
        /// Raises each named privilege to at least its depth, where the privilege allows that
        /// depth; names this document does not hold are skipped. Returns how many privileges were
        /// raised.
        /// </summary>
        private int Raise(IEnumerable<KeyValuePair<string, PrivilegeDepth>> privileges)
        {
            // Counted by name, so a name that matches both a cell and a line, or appears several
            // times, counts once.
            var raised = new HashSet<string>();
            foreach (var p in privileges)
            {
                var cell = PermissionCells.FirstOrDefault(f => f.Metadata.Name == p.Key);
                // Status differs from Max(Status, depth) only when depth is deeper: holding Local,
                // Basic gives Max Local and is skipped; holding null, Basic gives Basic and is
                // set; holding Basic, Global is set.
                if (cell != null && cell.Supports(p.Value) && cell.Status != ApplicationData.Instance.Max(cell.Status, p.Value))
                {
                    cell.Status = p.Value;
                    raised.Add(p.Key);
                }
                // Each name is also tried against the other lines, whether or not a cell matched.
                var line = Others.FirstOrDefault(f => f.Privilege.Name == p.Key);
                if (line != null && line.Privilege.CanBe(p.Value) && line.Status != ApplicationData.Instance.Max(line.Status, p.Value))
                {
                    line.Status = p.Value;
                    raised.Add(p.Key);
                }
            }
            return raised.Count;
        }
        #endregion
    }
}
