/*
 * Edits the privileges of several CRM roles at once. The constructor starts one BackgroundWorker
 * per role to fetch that role's current privileges, and meanwhile builds the shared permission
 * lines (Others, Entities) that the user edits for all roles together. The completion handler
 * counts finished loads and clears IsBusy once every worker has reported. Saving builds one
 * privilege list per role from the shared lines, merging with the role's loaded privileges in Add
 * mode or sending the chosen depths unchanged in Replace mode. It then sends one
 * replace-privileges request per role, awaiting each before the next.
 */
using System.Windows;
using VallaZa.Wpf.Crm2011RoleManager.Commands;
using VallaZa.Wpf.Crm2011RoleManager.ViewModels;
using System.Windows.Media;
using System.ComponentModel;
using VallaZa.MSCRM2011.General;
using VallaZa.MSCRM2011.General.Extensions;
using VallaZa.Wpf.Crm2011RoleManager.Models;
using Microsoft.Xrm.Sdk.Metadata;
using System.Linq;
using VallaZa.Wpf.Common;
using Microsoft.Xrm.Client.Services;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Client;
using Microsoft.Xrm.Sdk;
using System.Collections.Generic;
using System;

namespace VallaZa.Wpf.Crm2011RoleManager.Documents
{
    /// <summary>
    /// Represents the document contents
    /// that should appear when modifying
    /// one or more roles
    /// </summary>
    public class MultiRoleDocument : BaseDocument, ISave, IExecute
    {
        #region Public Properties

        /// <summary>
        /// Get/Set the roles being managed
        /// </summary>
        public List<Role> Roles { get; set; }

        /// <summary>
        /// Bulk save type property
        /// </summary>
        public BulkType Type { get; set; }

        /// <summary>
        /// Bulk save type enum
        /// </summary>
        public enum BulkType
        {
            /// <summary>
            /// The request carries only the depths picked in the document, with no merge against
            /// what the role already holds.
            /// </summary>
            Replace,
            /// <summary>
            /// The chosen depth is combined with each role's current depth, so that role's
            /// privileges must have loaded first.
            /// </summary>
            Add
        }

        /// <summary>
        /// Returns the Image source
        /// </summary>
        public ImageSource Image
        {
            get
            {
                // A vector icon drawn in one fill colour from parsed path data.
                var image = new DrawingImage();
                var d = new GeometryDrawing();
                d.Brush = new SolidColorBrush(Color.FromRgb(28, 82, 135));
                // The F1 prefix selects the nonzero fill rule for the path.
                var geometry = Geometry.Parse("F1 M 25,16L 44.25,16L 57,28.75L 57,54L 53,54L 53,59L 20,59L 20,20L 25,20L 25,16 Z M 25.3334,53.8333L 25,24L 24,24L 24,55L 49,55L 49,54L 25.3334,53.8333 Z M 29,20L 29,50L 53,50L 53,33L 40,33L 40,20L 29,20 Z M 44,21.25L 44,29L 51.75,29L 44,21.25 Z ");
                d.Geometry = geometry;
                image.Drawing = d;
                return image;
            }
        }

        /// <summary>
        /// This document receives its role list on construction
        /// </summary>
        public override bool HasRoleList
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Get the Title of this document
        /// </summary>
        override public string Title
        {
            get
            {
                // With three roles the title reads "Roles: 3".
                return "Roles: " + this.Roles.Count;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public MultiRoleDocument(List<Role> Roles)
        {
            this.Roles = Roles;

            // The tooltip lists each role by name.
            ToolTipList = Roles.Select(f => f.Name).ToList();

            // IsBusy is cleared only by the completion handler after the last worker finishes, so
            // with an empty list no worker runs and it stays set.
            IsBusy = true;

            foreach (var role in Roles)
            {
                var bg = new BackgroundWorker();
                bg.DoWork += bg_DoWork;
                bg.RunWorkerCompleted += bg_RunWorkerCompleted;
                // The role is passed as the worker argument so that DoWork can read its Id and
                // hand it back with the result.
                bg.RunWorkerAsync(role);
            }


            // The lines are built right away, without waiting for any worker to finish.
            var lines = CreateLines(null);
            this.Others = lines.Others;
            this.Entities = lines.Entities;

            // This is set before the loads finish, so a failing worker later overwrites it.
            this.Status = "Permissions Loaded";
        }
        #endregion

        #region Data Load Events

        /// <summary>
        /// This counts completed workers, failed ones included, and is compared with Roles.Count.
        /// </summary>
        private int permissionsLoaded = 0;
        private void bg_DoWork(object sender, DoWorkEventArgs e)
        {
            // Each worker opens its own service from the connection string.
            var crm = new OrganizationService(CrmConnection.Parse(ViewModel.Instance.ConnectionString));

            var response = crm.Execute<RetrieveRolePrivilegesRoleResponse>(new RetrieveRolePrivilegesRoleRequest
                {
                    RoleId = (e.Argument as Role).Id
                });
            // The role travels with the response so the completion handler knows which role to
            // fill.
            e.Result = new Tuple<Role, RetrieveRolePrivilegesRoleResponse>(e.Argument as Role, response);
        }

        private void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            permissionsLoaded++;
            if (e.Error == null)
            {
                var tuple = e.Result as Tuple<Role, RetrieveRolePrivilegesRoleResponse>;

                // A new collection replaces Privileges, and from then on ReadOnly no longer counts
                // this role as unloaded.
                tuple.Item1.Privileges = new System.Collections.ObjectModel.ObservableCollection<RolePrivilege>();
                foreach (var p in tuple.Item2.RolePrivileges)
                {
                    tuple.Item1.Privileges.Add(p);
                }
            }
            else
            {
                // A failed role keeps Privileges unset, so in Add mode ReadOnly stays true.
                Status = "Permissions Loading Failed";
            }

            // The counter was already incremented above, so this is reached even when some loads
            // failed.
            if (permissionsLoaded == Roles.Count)
            {
                this.IsBusy = false;
            }
        }
        #endregion

        #region Save Events
        /// <summary>
        /// Add mode merges against each role's current privileges, so it cannot save until all of
        /// them have loaded.
        /// </summary>
        bool ISave.ReadOnly { get { return Type == BulkType.Add && Roles.Any(f => f.Privileges == null); } }

        async void ISave.Execute()
        {
            Status = "Saving...";
            var connection = CrmConnection.Parse(ViewModel.Instance.ConnectionString);
            var crm = new OrganizationService(connection);

            // One request is sent per role. Once a role fails, the status stays Save Failed.
            var failed = false;
            foreach (var role in Roles)
            {
                var rolePrivileges = new List<RolePrivilege>();

                foreach (var l in Others)
                {
                    if (Type == BulkType.Add)
                    {
                        var privilege = role.Privileges.FirstOrDefault(f => l.Privilege.Id == f.PrivilegeId);
                        // The role's current depth, or null if it lacks the privilege, is combined
                        // with the line's chosen status, and a null result adds nothing for this
                        // privilege.
                        var r = ApplicationData.Instance.Max(privilege == null ? (PrivilegeDepth?)null : privilege.Depth, l.Status);

                        if (r != null)
                        {
                            // Each privilege is tied to the business unit of the role being saved.
                            var rp = new RolePrivilege((PrivilegeDepth)r, l.Privilege.Id, role.BusinessUnitId);
                            rolePrivileges.Add(rp);
                        }
                    }
                    else if (l.Status != null)
                    {
                        // Replace mode sends the chosen depth as it is.
                        rolePrivileges.Add(new RolePrivilege(l.Status.Value, l.Privilege.Id, role.BusinessUnitId));
                    }
                }

                // The entity grid cells go through the same Add or Replace handling as the lines
                // above.
                foreach (var l in PermissionCells)
                {
                    if (Type == BulkType.Add)
                    {

                        var privilege = role.Privileges.FirstOrDefault(f => l.Metadata.PrivilegeId == f.PrivilegeId);
                        var max = ApplicationData.Instance.Max(privilege == null ? (PrivilegeDepth?)null : privilege.Depth, l.Status);
                        if (max != null)
                        {
                            var rp = new RolePrivilege
                            {
                                Depth = (PrivilegeDepth)max,
                                PrivilegeId = l.Metadata.PrivilegeId,
                                BusinessUnitId = role.BusinessUnitId
                            };

                            rolePrivileges.AddNotNull(rp);
                        }
                    }
                    else
                    {
                        // AddNotNull skips a cell for which the helper returns null.
                        rolePrivileges.AddNotNull(RolePrivilegeFromCell(role, l));
                    }
                }

                try
                {
                    // Awaiting each request sends the roles one after another, never in parallel.
                    await crm.ExecuteAsync<ReplacePrivilegesRoleResponse>(new ReplacePrivilegesRoleRequest
                        {
                            RoleId = role.Id,
                            Privileges = rolePrivileges.ToArray()
                        });

                    // After any failure, a later success neither resets the status nor clears the
                    // dirty marker.
                    if (!failed)
                    {
                        Status = "Save Complete";
                        IsDirty = Visibility.Hidden;
                    }
                }
                catch
                {
                    // The exception is swallowed and the loop goes on to the next role.
                    failed = true;
                    Status = "Save Failed";
                }
            }
        }
        #endregion
    }
}
