/*
 * Holds the shared state of the role manager window: the current connection, retrieved metadata
 * and privilege lists, open documents and the selected one, recent connections, and a name-keyed
 * map of commands. One static Instance is built when the type initializes. Its constructor creates
 * the storage folder, starts reloading recent connections, registers every command and builds the
 * privilege-depth applicators with the first one selected. The notifying setters raise
 * PropertyChanged only when the new value differs from the stored one, and RefreshCommands lets
 * callers make each command re-query whether it can run.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Messages;
using VallaZa.Wpf.Crm2011RoleManager.Models;
using VallaZa.Wpf.Common;
using VallaZa.Wpf.Crm2011;
using VallaZa.Wpf.Crm2011RoleManager.Commands;
using VallaZa.Wpf.Crm2011RoleManager.Documents;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace VallaZa.Wpf.Crm2011RoleManager
{
    public class ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Assigned once in the constructor and read by RefreshCommands, which walks every
        /// registered entry.
        /// </summary>
        private CommandMap _commands;

        public CommandMap Commands { get { return _commands; } }

        // Status
        private string _Status;
        public string Status
        {
            get { return _Status; }
            set
            {
                // An assignment that compares equal returns without raising PropertyChanged, so
                // re-setting the same status text causes no binding updates.
                if (_Status != value)
                {
                    _Status = value;
                    RaisePropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// Commands that do not implement IRaiseCanExecuteChanged are skipped without error, so
        /// only those commands get their CanExecuteChanged raised here.
        /// </summary>
        public void RefreshCommands()
        {
            foreach (KeyValuePair<string, ICommand> item in _commands.Commands)
            {
                if (item.Value as IRaiseCanExecuteChanged != null)
                {
                    (item.Value as IRaiseCanExecuteChanged).RaiseCanExecuteChanged();
                }
            }
        }

        // IsBusy
        private bool _IsBusy;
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

        // Metadata
        public RetrieveAllEntitiesResponse Metadata { get; set; }

        // EntityPrivileges
        public List<Privilege> EntityPrivileges { get; set; }

        // OtherPrivileges
        public List<Privilege> OtherPrivileges { get; set; }

        // PrivilegeDepthApplicators
        public List<PrivilegeDepthApplicator> PrivilegeDepthApplicators { get; set; }


        // Connection
        private ConnectionString _Connection;
        public ConnectionString Connection
        {
            get { return _Connection; }
            set
            {
                if (_Connection != value)
                {
                    _Connection = value;
                    RaisePropertyChanged("Connection");
                }
            }
        }

        // SelectedPrivilegeDepthApplicator
        private PrivilegeDepthApplicator _SelectedPrivilegeDepthApplicator;
        public PrivilegeDepthApplicator SelectedPrivilegeDepthApplicator
        {
            get { return _SelectedPrivilegeDepthApplicator; }
            set
            {
                if (_SelectedPrivilegeDepthApplicator != value)
                {
                    _SelectedPrivilegeDepthApplicator = value;
                    RaisePropertyChanged("SelectedPrivilegeDepthApplicator");
                }
            }
        }

        /// <summary>
        /// Computed from Connection on each read and returns an empty string while Connection is
        /// null; no PropertyChanged is raised for this name, even when Connection changes.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                if (Connection != null)
                {
                    return Connection.GetOrganizationCrmConnectionString();
                }
                return string.Empty;
            }
        }

        // Documents
        private ObservableCollection<IDocument> _Documents;
        public ObservableCollection<IDocument> Documents
        {
            get { return _Documents; }
            set
            {
                if (_Documents != value)
                {
                    _Documents = value;
                    RaisePropertyChanged("Documents");
                }
            }
        }

        // SelectedDocument
        private IDocument _SelectedDocument;
        public IDocument SelectedDocument
        {
            get { return _SelectedDocument; }
            set
            {
                if (_SelectedDocument != value)
                {
                    _SelectedDocument = value;
                    RaisePropertyChanged("SelectedDocument");
                    // Also raises a notification for "SelectedDocumentEditable", so anything bound
                    // to that name is read again whenever the selection changes.
                    RaisePropertyChanged("SelectedDocumentEditable");
                }
            }
        }

        // RecentItems
        private RecentConnectionList _RecentItems;
        public RecentConnectionList RecentItems
        {
            get { return _RecentItems; }
            set
            {
                if (_RecentItems != value)
                {
                    _RecentItems = value;
                    RaisePropertyChanged("RecentItems");
                }
            }
        }

        public ViewModel()
        {


            // Set through the property, but nothing can be subscribed to PropertyChanged yet
            // inside the constructor, so that notification reaches no one.
            Documents = new ObservableCollection<IDocument>();

            // Initialize Recent items
            string storageFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VallaZa");
            storageFolder = System.IO.Path.Combine(storageFolder, "RoleManager");
            // The folder has to exist before RecentConnectionList is given a file path inside it,
            // e.g. "<ApplicationData>\VallaZa\RoleManager\RecentItems.xml".
            if (!System.IO.Directory.Exists(storageFolder))
            {
                System.IO.Directory.CreateDirectory(storageFolder);
            }
            // The list is given the full path of an XML file inside the storage folder created
            // just above.
            RecentItems = new RecentConnectionList(System.IO.Path.Combine(storageFolder, "RecentItems.xml"));
            // Nothing from this call is awaited, so the constructor does not wait for the reload
            // to finish.
            RecentItems.ReloadAsync();

            _commands = new CommandMap();
            _commands.AddCommand("About", new Wpf.Common.Commands.About());
            // Exit is registered with a delegate rather than a command object; it ends the WPF
            // application through Application.Current.
            _commands.AddCommand("Exit", o => { Application.Current.Shutdown(); });
            _commands.AddCommand("Close", new Commands.Close());
            _commands.AddCommand("Connect", new Commands.Connect());
            _commands.AddCommand("Disconnect", new Commands.Disconnect());
            _commands.AddCommand("ExportAsTemplate", new Commands.ExportAsTemplate());
            _commands.AddCommand("MergeFromRoles", new Commands.MergeFromRoles());
            _commands.AddCommand("MergeFromTemplate", new Commands.MergeFromTemplate());
            _commands.AddCommand("MergeFromTrace", new Commands.MergeFromTrace());
            _commands.AddCommand("NewRole", new Commands.NewRole());
            _commands.AddCommand("OpenRole", new Commands.OpenRole());
            _commands.AddCommand("OpenUser", new Commands.OpenUser());
            _commands.AddCommand("SaveRole", new Commands.SaveRole());

            // The converter maps a privilege depth, or null, to an image path. The "as string"
            // casts below yield null if the converter returns anything other than a string.
            Converters.PrivilegeDepthConverter privilegeDepthConverter = new Converters.PrivilegeDepthConverter();
            PrivilegeDepthApplicators = new List<PrivilegeDepthApplicator>();
            // The first entry has neither a depth nor Clear set, unlike every other entry, and it
            // is the one selected by default below.
            PrivilegeDepthApplicators.Add(new PrivilegeDepthApplicator() { Name = "Toogle", Image = "/FenbeTo.RoleManager;component/Images/arrow_refresh.png" });
            // "None" passes null to the converter and sets Clear instead of a depth.
            PrivilegeDepthApplicators.Add(new PrivilegeDepthApplicator() { Name = "None", Clear = true, Image = privilegeDepthConverter.Convert(null) as string });
            PrivilegeDepthApplicators.Add(new PrivilegeDepthApplicator() { Name = "User", PrivilegeDepth = PrivilegeDepth.Basic, Image = privilegeDepthConverter.Convert(PrivilegeDepth.Basic) as string });
            PrivilegeDepthApplicators.Add(new PrivilegeDepthApplicator() { Name = "BU", PrivilegeDepth = PrivilegeDepth.Local, Image = privilegeDepthConverter.Convert(PrivilegeDepth.Local) as string });
            PrivilegeDepthApplicators.Add(new PrivilegeDepthApplicator() { Name = "PC", PrivilegeDepth = PrivilegeDepth.Deep, Image = privilegeDepthConverter.Convert(PrivilegeDepth.Deep) as string });
            PrivilegeDepthApplicators.Add(new PrivilegeDepthApplicator() { Name = "ORG", PrivilegeDepth = PrivilegeDepth.Global, Image = privilegeDepthConverter.Convert(PrivilegeDepth.Global) as string });
            // Assigned through the property, so it raises PropertyChanged, though nothing can have
            // subscribed yet during construction.
            SelectedPrivilegeDepthApplicator = PrivilegeDepthApplicators[0];
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A static field initializer, so creating the storage folder, registering the commands and
        /// starting the recent-items reload all happen the first time the type is used.
        /// </summary>
        static public ViewModel Instance = new ViewModel();

        /// <summary>
        /// Does nothing when there are no subscribers. The name passed in must match the property's
        /// name exactly, or bindings to that property are not refreshed.
        /// </summary>
        public void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
