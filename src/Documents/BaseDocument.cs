/*
 * Builds the shared base for role-privilege documents. It turns the loaded metadata and a role's
 * retrieved privileges into entity lines and other-privilege lines, and exposes them through
 * sorted, filtered collection views for binding. CreateLines builds the lines and calls InitCell
 * for each privilege type, so each privilege id maps to one PermissionCell kept in
 * PermissionCells. Setting Entities or Others creates their views, and the filter properties
 * refresh those views when they change. Status changes on cells and other lines reach
 * cell_PropertyChanged, which marks the document dirty, and RolePrivilegeFromCell turns an edited
 * cell back into a RolePrivilege.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.ComponentModel;
using VallaZa.Wpf.Crm2011RoleManager.Models;
using System.Windows;

namespace VallaZa.Wpf.Crm2011RoleManager.Documents
{
    /// <summary>
    /// Subclasses supply Title and may override the Can flags and the Save, SaveAs, Merge and Trace
    /// actions; the base versions of those actions do nothing.
    /// </summary>
    public abstract class BaseDocument : IDocument, INotifyPropertyChanged
    {
        private int _TabIndex;
        public abstract string Title { get; }

        /// <summary>
        /// The four entity filters start true, so every entity line shows until one is cleared; a
        /// null value acts as unchecked because filter compares each one with == true.
        /// </summary>
        private bool? _IsCustomFilter = true;
        private bool? _IsBuiltInFilter = true;
        private bool? _HasPermissions = true;
        private bool? _DoesntHavePermission = true;
        private string _FilterText;
        private IEnumerable<string> _ToolTipList;
        private bool _IsBusy;
        /// <summary>
        /// Stays Hidden until a cell's Status changes after loading, then becomes Visible; the type
        /// is Visibility rather than bool.
        /// </summary>
        private Visibility _IsDirty = Visibility.Hidden;
        private string _Status;
        private List<EntityPermissionLine> _Entities;
        private ListCollectionView _FilteredEntities;
        private ListCollectionView _FilteredOthers;
        private List<OtherPermissionLine> _Others;
        private IEnumerable<KeyValuePair<string, Guid>> _Users;

        public BaseDocument()
        {
            PermissionCells = new List<PermissionCell>();
        }

        public virtual bool HasRoleList { get { return false; } }

        public int TabIndex
        {
            get { return _TabIndex; }
            set
            {
                if (_TabIndex != value)
                {
                    _TabIndex = value;
                    RaisePropertyChanged("TabIndex");
                }
            }
        }

        /// <summary>
        /// The view does not rerun its Filter predicate when this property changes, so the setter
        /// refreshes FilteredEntities itself; the null check covers changes made before Entities is
        /// set.
        /// </summary>
        public bool? IsCustomFilter
        {
            get { return _IsCustomFilter; }
            set
            {
                if (_IsCustomFilter != value)
                {
                    _IsCustomFilter = value;
                    RaisePropertyChanged("IsCustomFilter");
                    if (FilteredEntities != null) { FilteredEntities.Refresh(); }
                }
            }
        }

        public bool? IsBuiltInFilter
        {
            get { return _IsBuiltInFilter; }
            set
            {
                if (_IsBuiltInFilter != value)
                {
                    _IsBuiltInFilter = value;
                    RaisePropertyChanged("IsBuiltInFilter");
                    if (FilteredEntities != null) { FilteredEntities.Refresh(); }
                }
            }
        }
        public bool? HasPermissions
        {
            get { return _HasPermissions; }
            set
            {
                if (_HasPermissions != value)
                {
                    _HasPermissions = value;
                    RaisePropertyChanged("HasPermissions");
                    if (FilteredEntities != null) { FilteredEntities.Refresh(); }
                }
            }
        }
        public bool? DoesntHavePermission
        {
            get { return _DoesntHavePermission; }
            set
            {
                if (_DoesntHavePermission != value)
                {
                    _DoesntHavePermission = value;
                    RaisePropertyChanged("DoesntHavePermission");
                    if (FilteredEntities != null) { FilteredEntities.Refresh(); }
                }
            }
        }
        /// <summary>
        /// FilterText is the only filter that also refreshes FilteredOthers, since filterOthers
        /// reads no other filter property.
        /// </summary>
        public string FilterText
        {
            get { return _FilterText; }
            set
            {
                if (_FilterText != value)
                {
                    _FilterText = value;
                    RaisePropertyChanged("FilterText");
                    if (FilteredEntities != null) { FilteredEntities.Refresh(); }
                    if (FilteredOthers != null) { FilteredOthers.Refresh(); }
                }
            }
        }

        public IEnumerable<string> ToolTipList
        {
            get { return _ToolTipList; }
            set
            {
                if (_ToolTipList != value)
                {
                    _ToolTipList = value;
                    RaisePropertyChanged("ToolTipList");
                }
            }
        }

        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                if (_IsBusy != value)
                {
                    _IsBusy = value;
                    RaisePropertyChanged("IsBusy");
                }
            }
        }

        public Visibility IsDirty
        {
            get { return _IsDirty; }
            set
            {
                if (_IsDirty != value)
                {
                    _IsDirty = value;
                    RaisePropertyChanged("IsDirty");
                }
            }
        }

        public string Status
        {
            get { return _Status; }
            set
            {
                if (_Status != value)
                {
                    _Status = value;
                    RaisePropertyChanged("Status");
                }
            }
        }

        public List<EntityPermissionLine> Entities
        {
            get { return _Entities; }
            set
            {
                if (_Entities != value)
                {
                    _Entities = value;
                    // The default view belongs to this list instance, so a new list gets a fresh
                    // view. Live sorting keeps lines ordered by DisplayName as they change, and
                    // filter decides which lines show.
                    var view = (CollectionViewSource.GetDefaultView(Entities) as ListCollectionView);
                    view.IsLiveSorting = true;
                    view.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
                    view.Filter = filter;

                    FilteredEntities = view;
                    RaisePropertyChanged("Entities");
                }
            }
        }

        /// <summary>
        /// Keeps a line only if it passes three checks in turn: custom or built-in, with or without
        /// a depth set, then text match. For example, with IsCustomFilter true, IsBuiltInFilter
        /// false and HasPermissions true, a custom line whose Read cell has a Status passes the
        /// first two checks. FilterText "acc" then matches a DisplayName of "Account", ignoring
        /// case.
        /// </summary>
        private bool filter(object item)
        {
            var pline = item as EntityPermissionLine;
            // A line has permissions when any of its cells exists and has a non-null Status; a
            // null cell, for a privilege type the entity lacks, counts as none.
            var hasPermissions = false;

            if ((pline.Create != null && pline.Create.Status != null)
                || (pline.Read != null && pline.Read.Status != null)
                || (pline.Write != null && pline.Write.Status != null)
                || (pline.Delete != null && pline.Delete.Status != null)
                || (pline.Assign != null && pline.Assign.Status != null)
                || (pline.Append != null && pline.Append.Status != null)
                || (pline.AppendTo != null && pline.AppendTo.Status != null)
                || (pline.Share != null && pline.Share.Status != null)
                || (pline.Reparent != null && pline.Reparent.Status != null)
                )
            { hasPermissions = true; }

            if ((pline.IsCustom && IsCustomFilter == true) || (!pline.IsCustom && IsBuiltInFilter == true))
            {
                if ((HasPermissions == true && hasPermissions == true) || (DoesntHavePermission == true && hasPermissions == false))
                {
                    // Null or empty text matches every line; otherwise the text must occur in
                    // either the display name or the logical name.
                    if (!String.IsNullOrEmpty(FilterText))
                    {
                        return pline.DisplayName.IndexOf(FilterText, StringComparison.CurrentCultureIgnoreCase) >= 0
                            || pline.LogicalName.IndexOf(FilterText, StringComparison.CurrentCultureIgnoreCase) >= 0;
                    }
                    else { return true; }
                }
            }
            return false;
        }

        public ListCollectionView FilteredEntities
        {
            get { return _FilteredEntities; }
            set
            {
                if (_FilteredEntities != value)
                {
                    _FilteredEntities = value;
                    RaisePropertyChanged("FilteredEntities");
                }
            }
        }

        public ListCollectionView FilteredOthers
        {
            get { return _FilteredOthers; }
            set
            {
                if (_FilteredOthers != value)
                {
                    _FilteredOthers = value;
                    RaisePropertyChanged("FilteredOthers");
                }
            }
        }

        public List<OtherPermissionLine> Others
        {
            get { return _Others; }
            set
            {
                if (_Others != value)
                {
                    _Others = value;
                    // Sorted like the entity view, but filtered only by FilterText.
                    var view = (CollectionViewSource.GetDefaultView(Others) as ListCollectionView);
                    view.IsLiveSorting = true;
                    view.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
                    view.Filter = filterOthers;
                    FilteredOthers = view;
                    RaisePropertyChanged("Others");
                }
            }
        }

        private bool filterOthers(object item)
        {
            // The cast is unchecked, so items in this view must be OtherPermissionLine instances.
            var pline = item as OtherPermissionLine;
            if (String.IsNullOrEmpty(FilterText))
            {
                return true;
            }
            else
            {
                return pline.DisplayName.IndexOf(FilterText, StringComparison.CurrentCultureIgnoreCase) >= 0
                    || pline.LogicalName.IndexOf(FilterText, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given property name; nothing happens when no handler is
        /// attached.
        /// </summary>
        public void RaisePropertyChanged(string s)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(s));
            }
        }

        /// <summary>
        /// Defaults a subclass may override: import, export and merge are on, and user listing is
        /// off.
        /// </summary>
        public virtual bool CanXmlImport { get { return true; } }
        public virtual bool CanXmlExport { get { return true; } }
        public virtual bool CanMerge { get { return true; } }
        public virtual bool CanListUsers { get { return false; } }

        public IEnumerable<KeyValuePair<string, Guid>> Users
        {
            get { return _Users; }
            set
            {
                if (_Users != value)
                {
                    _Users = value;
                    RaisePropertyChanged("Users");
                }
            }
        }

        /// <summary>
        /// These actions are empty here; a subclass overrides the ones it supports.
        /// </summary>
        public virtual void Save() { }
        public virtual void SaveAs() { }
        public virtual void Merge() { }
        public virtual void Trace() { }

        /// <summary>
        /// Shared by all lines built through InitCell, with one cell per privilege id, so a
        /// privilege met twice yields the same cell.
        /// </summary>
        public List<PermissionCell> PermissionCells { get; set; }
        /// <summary>
        /// Returns null when the entity defines no privilege of the given type. Otherwise it looks
        /// up the cell by privilege id and returns an existing one unchanged, without applying
        /// rolepriv again. A new cell takes the role's depth for that privilege when rolepriv lists
        /// one; otherwise its Status stays null.
        /// </summary>
        protected virtual PermissionCell InitCell(PrivilegeType type, SecurityPrivilegeMetadata[] entityprivileges, RetrieveRolePrivilegesRoleResponse rolepriv)
        {
            var temp = entityprivileges.FirstOrDefault(f => f.PrivilegeType == type);
            if (temp != null)
            {
                var r = PermissionCells.FirstOrDefault(f => f.Metadata.PrivilegeId == temp.PrivilegeId);
                if (r == null)
                {
                    r = new PermissionCell();
                    PermissionCells.Add(r);

                    if (rolepriv != null && rolepriv.RolePrivileges != null)
                    {
                        var rprivilege = rolepriv.RolePrivileges.FirstOrDefault(f => f.PrivilegeId == temp.PrivilegeId);
                        if (rprivilege != null)
                        {
                            r.Status = rprivilege.Depth;
                        }
                    }
                    r.Metadata = temp;
                    // The handler is attached only after Status is set, so the initial depth does
                    // not mark the document dirty.
                    r.PropertyChanged += new PropertyChangedEventHandler(cell_PropertyChanged);
                }
                return r;
            }
            return null;
        }

        /// <summary>
        /// Builds a line for each entity that defines privileges and one for each other privilege,
        /// holding the depths that the role's privileges give.
        /// </summary>
        protected Results CreateLines(RetrieveRolePrivilegesRoleResponse rolepriv)
        {
            // Entity perms
            var entities = new List<EntityPermissionLine>();
            // Entities with no privileges get no line at all.
            foreach (var f in ViewModel.Instance.Metadata.EntityMetadata.Where(f => f.Privileges.Length > 0))
            {
                var line = new EntityPermissionLine();
                line.IsCustom = f.IsCustomEntity.GetValueOrDefault(false);
                line.LogicalName = f.LogicalName;
                // Without a user-localized label, DisplayName stays unset.
                if (f.DisplayName != null
                    && f.DisplayName.UserLocalizedLabel != null)
                {
                    line.DisplayName = f.DisplayName.UserLocalizedLabel.Label;
                }

                entities.Add(line);

                // The cells take the role's depths; without a role (null), they start with no depth
                // selected.
                line.Create = InitCell(PrivilegeType.Create, f.Privileges, rolepriv);
                line.Read = InitCell(PrivilegeType.Read, f.Privileges, rolepriv);
                line.Write = InitCell(PrivilegeType.Write, f.Privileges, rolepriv);
                line.Delete = InitCell(PrivilegeType.Delete, f.Privileges, rolepriv);
                line.Append = InitCell(PrivilegeType.Append, f.Privileges, rolepriv);
                line.AppendTo = InitCell(PrivilegeType.AppendTo, f.Privileges, rolepriv);
                line.Assign = InitCell(PrivilegeType.Assign, f.Privileges, rolepriv);
                line.Share = InitCell(PrivilegeType.Share, f.Privileges, rolepriv);
            }

            var others = new List<OtherPermissionLine>();
            // Each other privilege gets its own line instead of a shared cell, so PermissionCells
            // is not consulted here.
            foreach (var f in ViewModel.Instance.OtherPrivileges)
            {
                var line = new OtherPermissionLine(f);
                if (rolepriv != null)
                {
                    var rprivilege = rolepriv.RolePrivileges.FirstOrDefault(p => p.PrivilegeId == f.Id);
                    if (rprivilege != null)
                    {
                        line.Status = rprivilege.Depth;
                    }
                }
                // As for the cells, only edits after the load mark the document changed.
                line.PropertyChanged += new PropertyChangedEventHandler(cell_PropertyChanged);

                others.Add(line);
            }

            // Results only carries the two lists; they are not assigned to Entities or Others
            // here, so no views are built by this call.
            return new Results() { Entities = entities, Others = others };
        }

        /// <summary>
        /// Changes to any other property are ignored, and nothing in this class sets IsDirty back
        /// to Hidden once it is Visible.
        /// </summary>
        void cell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // We need to change this doc to IsDirty anytime there is a change in one of the cells' status.
            if (e.PropertyName == "Status")
            {
                IsDirty = Visibility.Visible;
            }
        }

        /// <summary>
        /// Converts a cell into a RolePrivilege holding the cell's depth, its privilege id and the
        /// role's business unit. It returns null for a missing cell or for one with no depth
        /// selected, so a null result means there is no privilege to write for that cell.
        /// </summary>
        protected RolePrivilege RolePrivilegeFromCell(Role r, PermissionCell c)
        {
            if (c != null)
            {
                if (c.Status != null)
                {
                    return new RolePrivilege() { Depth = c.Status.Value, PrivilegeId = c.Metadata.PrivilegeId, BusinessUnitId = r.BusinessUnitId };
                }
            }
            return null;
        }
    }
}
