/*
 * Wraps a CRM role Entity and reads its name, id, customizable flag and business unit directly
 * from the entity's attributes. A Name change is written back into the entity and announced
 * through PropertyChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;

namespace VallaZa.Wpf.Crm2011RoleManager.Models
{
	public class Role : INotifyPropertyChanged
	{
		public Entity Entity { get; set; }

		public ObservableCollection<RolePrivilege> Privileges { get; set; }

		public Role(Entity e)
		{
			Entity = e;
		}

		public string Name
		{
			get
			{
				return Entity.Attributes["name"].ToString();
			}
			set
			{
				// Writes into the entity's attribute collection and raises Name only when the text
				// actually differs.
				if (value != Name)
				{
					Entity.Attributes["name"] = value;
					RaisePropertyChanged("Name");
				}
			}
		}

		public Guid Id
		{
			get
			{
				return Entity.Id;
			}
		}

        public bool iscustomizable
        {
            get
            {
                // Reads the boolean Value of the managed property stored under "iscustomizable".
                return ((Entity["iscustomizable"] as BooleanManagedProperty).Value);
            }
        }

		public Guid BusinessUnitId
		{
			get
			{
                // Takes the Guid from the business unit reference rather than the reference
                // itself.
                return (Entity["businessunitid"] as EntityReference).Id;
			}
		}

        #region PropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public void RaisePropertyChanged(string s)
		{
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(s));
		}
		#endregion
            
	}
}
