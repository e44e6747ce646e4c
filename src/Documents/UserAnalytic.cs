using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Client;
using Microsoft.Xrm.Client.Services;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using VallaZa.Wpf.Common.Controls;
using VallaZa.Wpf.Common.WebAPI;
using VallaZa.Wpf.Crm2011RoleManager.Models;

namespace VallaZa.Wpf.Crm2011RoleManager.Documents
{
    /// <summary>
    /// Shows what a user may do through all of the user's roles: each privilege at the deepest
    /// depth any of the roles gives, with the names of the roles that give it.
    /// </summary>
    public class UserAnalytic : BaseDocument
    {
        private KeyValuePair<string, Guid> _user;

        /// <summary>
        /// Get the Title of this document: the user's full name
        /// </summary>
        public override string Title
        {
            get { return _user.Key; }
        }

        /// <summary>
        /// The user's roles and their privileges load off the UI thread while the document is
        /// busy.
        /// </summary>
        public UserAnalytic(KeyValuePair<string, Guid> user)
        {
            _user = user;
            IsBusy = true;

            var bg = new BackgroundWorker();
            bg.DoWork += bg_DoWork;
            bg.RunWorkerCompleted += bg_RunWorkerCompleted;
            bg.RunWorkerAsync(user.Value);
        }

        private void bg_DoWork(object sender, DoWorkEventArgs e)
        {
            var crm = new OrganizationService(CrmConnection.Parse(ViewModel.Instance.ConnectionString));

            var qe = new QueryExpression("systemuserroles") { ColumnSet = new ColumnSet("systemuserid", "roleid") };
            qe.Criteria.AddCondition("systemuserid", ConditionOperator.Equal, (Guid)e.Argument);
            var userRoles = crm.Execute<RetrieveMultipleResponse>(new RetrieveMultipleRequest() { Query = qe }).EntityCollection.Entities;

            // The deepest privilege of all the roles, and the names of the roles that give it, by
            // privilege id.
            var deepest = new Dictionary<Guid, RolePrivilege>();
            var givenBy = new Dictionary<Guid, List<string>>();
            var roleNames = new List<string>();
            foreach (var userRole in userRoles)
            {
                var roleId = (Guid)userRole["roleid"];
                var rq = new QueryExpression("role") { ColumnSet = new ColumnSet("name") };
                rq.Criteria.AddCondition("roleid", ConditionOperator.Equal, roleId);
                var name = crm.Execute<RetrieveMultipleResponse>(new RetrieveMultipleRequest() { Query = rq }).EntityCollection.Entities[0]["name"].ToString();
                roleNames.Add(name);

                var response = crm.Execute<RetrieveRolePrivilegesRoleResponse>(new RetrieveRolePrivilegesRoleRequest() { RoleId = roleId });
                foreach (var p in response.RolePrivileges)
                {
                    if (!deepest.ContainsKey(p.PrivilegeId) || ApplicationData.Instance.Max(deepest[p.PrivilegeId].Depth, p.Depth) != deepest[p.PrivilegeId].Depth)
                    {
                        deepest[p.PrivilegeId] = p;
                    }
                    if (!givenBy.ContainsKey(p.PrivilegeId))
                    {
                        givenBy[p.PrivilegeId] = new List<string>();
                    }
                    givenBy[p.PrivilegeId].Add(name);
                }
            }

            // The lines are built as for one role that holds the deepest depths.
            var merged = new RetrieveRolePrivilegesRoleResponse();
            merged.Results["RolePrivileges"] = deepest.Values.ToArray();
            var results = CreateLines(merged);
            foreach (var c in PermissionCells.Where(f => givenBy.ContainsKey(f.Metadata.PrivilegeId)))
            {
                c.Roles = givenBy[c.Metadata.PrivilegeId];
            }
            foreach (var l in results.Others.Where(f => givenBy.ContainsKey(f.Privilege.Id)))
            {
                l.Roles = givenBy[l.Privilege.Id];
            }
            e.Result = new Tuple<Results, List<string>>(results, roleNames);
        }

        private void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsBusy = false;
            if (e.Error == null)
            {
                var result = e.Result as Tuple<Results, List<string>>;
                ToolTipList = result.Item2;
                Others = result.Item1.Others;
                Entities = result.Item1.Entities;
                Status = "Roles: " + string.Join(", ", result.Item2);
            }
            else
            {
                Status = "User Loading Failed";
                ErrorDialog.Open(ApplicationData.Instance.MainWindow, new ErrorReportData("User Loading Failed", e.Error), true);
            }
        }
    }
}
