/*
 * Holds a nullable privilege depth for one cell. Next cycles that depth through the levels the
 * cell's SecurityPrivilegeMetadata allows and raises PropertyChanged on each change. Supports
 * checks a proposed depth against the same flags. Metadata must be assigned before either is
 * called.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using System.Collections.Generic;
using System.ComponentModel;

namespace VallaZa.Wpf.Crm2011RoleManager.Models
{
	public class PermissionCell : INotifyPropertyChanged
	{
		public PermissionCell()
		{
			Roles = new List<string>();
		}

		public PrivilegeDepth? Minimum { get; set; }
		public SecurityPrivilegeMetadata Metadata { get; set; }

		PrivilegeDepth? _Status = null;
		public PrivilegeDepth? Status
		{
			get
			{
				return _Status;
			}
			set
			{
				if (_Status != value)
				{
					this._Status = value;
					RaisePropertyChanged("Status");
				}
			}
		}
		public bool IsComposite
		{
			get
			{
				return Roles.Count > 0;
			}
		}
		public List<string> Roles { get; set; }

		public RolePrivilege GetRolePrivilege(Role r)
		{
			return null;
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
		/// Same cycle as OtherPermissionLine.Next, but driven by Metadata: null, then each allowed
		/// depth in ascending order, then null again.
		/// </summary>
		public void Next()
		{
			int next = Status.HasValue ? (int)Status.Value : -1;

			if (next < 0 && Metadata.CanBeBasic) next = (int)PrivilegeDepth.Basic;
			else if (next < (int)PrivilegeDepth.Local && Metadata.CanBeLocal) next = (int)PrivilegeDepth.Local;
			else if (next < (int)PrivilegeDepth.Deep && Metadata.CanBeDeep) next = (int)PrivilegeDepth.Deep;
			else if (next < (int)PrivilegeDepth.Global && Metadata.CanBeGlobal) next = (int)PrivilegeDepth.Global;
			else next = -1;

			if (next == -1) Status = null;
			else { Status = (PrivilegeDepth)next; }
		}


        /// <summary>
        /// Null is accepted for any metadata. Otherwise the depth must match its CanBe flag, e.g.
        /// Deep returns true only if Metadata.CanBeDeep is set.
        /// </summary>
        public bool Supports(PrivilegeDepth? x)
        {
            if (x == null) return true;
            if (x == PrivilegeDepth.Basic && Metadata.CanBeBasic) return true;
            if (x == PrivilegeDepth.Local && Metadata.CanBeLocal) return true;
            if (x == PrivilegeDepth.Deep && Metadata.CanBeDeep) return true;
            if (x == PrivilegeDepth.Global && Metadata.CanBeGlobal) return true;
            return false;
        }
    }

}
