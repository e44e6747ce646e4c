/*
 * Modal window for finding a user by full name and opening a UserAnalytic document for the chosen
 * one. Pressing Return in the text box starts a BackgroundWorker that queries systemuser records
 * with a LIKE filter. The completion handler fills the list box with name and id pairs on the UI
 * thread, or shows an error dialog. Double-click or the button then adds a document to the shared
 * ViewModel and closes the dialog.
 */
using MahApps.Metro.Controls;
using Microsoft.Xrm.Client;
using Microsoft.Xrm.Client.Services;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Input;
using VallaZa.Wpf.Common.Controls;
using VallaZa.Wpf.Common.WebAPI;
using VallaZa.Wpf.Crm2011RoleManager.Documents;

namespace VallaZa.Wpf.Crm2011RoleManager.Windows
{
    /// <summary>
    /// Interaction logic for UserPicker.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public partial class UserPicker : MetroWindow
    {
        /// <summary>
        /// Blocks until the dialog closes, because ShowDialog is modal and the main window is its
        /// owner.
        /// </summary>
        public static void Open()
        {
            new UserPicker() { Owner = ApplicationData.Instance.MainWindow }.ShowDialog();
        }

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public UserPicker()
        {
            InitializeComponent();
            // Reuses the application's main window icon so the dialog matches it.
            this.Icon = System.Windows.Application.Current.MainWindow.Icon;
            this.Activated += new EventHandler(UserPicker_Activated);
        }
        #endregion

        #region UserPicker_Activated - void (object, EventArgs)
        /// <summary>
        /// UserPicker_Activated
        /// </summary>
        private void UserPicker_Activated(object sender, EventArgs e)
        {
            // Puts focus in the search box each time the window becomes active, so typing can
            // start at once.
            tb.Focus();
        }
        #endregion

        #region TextBox_KeyUp - void (object, KeyEventArgs)
        /// <summary>
        /// TextBox_KeyUp
        /// </summary>
        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // This local tb is the sender and hides the tb field of the same name inside this
            // method.
            TextBox tb = sender as TextBox;
            if (e.Key == Key.Return)
            {
                // The box stays disabled and the adorner visible until bg_RunWorkerCompleted
                // resets both, so only one search runs at a time.
                tb.IsEnabled = false;
                ac.IsAdornerVisible = true;
                BackgroundWorker bg = new BackgroundWorker();
                bg.DoWork += new DoWorkEventHandler(bg_DoWork);
                bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bg_RunWorkerCompleted);
                // Turns user '*' wildcards into SQL-style '%' and appends a trailing '%', so
                // "smi*th" becomes "smi%th%" and matches names starting that way.
                bg.RunWorkerAsync(tb.Text.Replace('*', '%') + "%");
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Roles
        /// </summary>
        public List<Models.Role> Roles { get; set; }
        #endregion

        /// <summary>
        /// bg_DoWork
        /// </summary>
        private void bg_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread and builds a new service from the connection string for each
            // search.
            OrganizationService os = new OrganizationService(CrmConnection.Parse(ViewModel.Instance.ConnectionString));

            QueryExpression qe = new QueryExpression("systemuser") { ColumnSet = new ColumnSet("fullname", "systemuserid") };
            // e.Argument is the pattern prepared in TextBox_KeyUp, matched against fullname with
            // LIKE.
            qe.Criteria.AddCondition("fullname", ConditionOperator.Like, e.Argument.ToString());
            qe.AddOrder("fullname", OrderType.Ascending);

            // The response is passed to bg_RunWorkerCompleted through e.Result.
            e.Result = os.Execute<RetrieveMultipleResponse>(new RetrieveMultipleRequest() { Query = qe });
        }

        /// <summary>
        /// bg_RunWorkerCompleted
        /// </summary>
        private void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // These resets come before the error check, so the box is usable again after both
            // success and failure.
            ac.IsAdornerVisible = false;
            tb.IsEnabled = true;
            if (e.Error == null)
            {
                RetrieveMultipleResponse rmr = e.Result as RetrieveMultipleResponse;
                List<KeyValuePair<string, Guid>> items = new List<KeyValuePair<string, Guid>>();
                foreach (Entity en in rmr.EntityCollection.Entities)
                {
                    // Assumes each returned record has a fullname, since only fullname and
                    // systemuserid were requested.
                    items.Add(new KeyValuePair<string, Guid> (en["fullname"].ToString(), en.Id));
                }
                lb.ItemsSource = items;
            }
            else
            {
                // On failure the list keeps its previous items and the error is shown over the
                // main window.
                ErrorDialog.Open(ApplicationData.Instance.MainWindow, new ErrorReportData("User Loading Failed", e.Error), true);
            }
        }

        #region ListBoxItem_DoubleClick - void (object, MouseButtonEventArgs)
        /// <summary>
        /// ListBoxItemDoubleClick
        /// </summary>
        private void ListBoxItem_DoubleClick(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // Double-click reuses the button logic; the null arguments are fine because
            // Button_Click never reads them.
            Button_Click(null, null);
        }
        #endregion

        #region Button_Click - void ()
        /// <summary>
        /// Button_Click
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no selection nothing happens and the dialog stays open.
            if (lb.SelectedIndex >= 0) {
                ViewModel.Instance.Documents.Add(new UserAnalytic((KeyValuePair<string, Guid>)lb.SelectedItem));
                // Selects the first document only when none is selected yet, leaving an existing
                // selection alone.
                if (ViewModel.Instance.SelectedDocument == null && ViewModel.Instance.Documents.Count > 0)
                {
                    ViewModel.Instance.SelectedDocument = ViewModel.Instance.Documents[0];
                }

                // Setting DialogResult on a window shown by ShowDialog closes it.
                this.DialogResult = true;
            }
        }
        #endregion
    }
}
