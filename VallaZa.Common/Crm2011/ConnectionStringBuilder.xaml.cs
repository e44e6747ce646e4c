using System.Windows;

namespace VallaZa.Wpf.Crm2011
{
    /// <summary>
    /// Asks for the server, organization and credentials to connect with.
    /// </summary>
    public partial class ConnectionStringBuilder : Window
    {
        public ConnectionStringBuilder()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Prefilled with the given connection.
        /// </summary>
        public ConnectionStringBuilder(ConnectionString connection)
            : this()
        {
            tbServerUrl.Text = connection.ServerUrl;
            tbOrganization.Text = connection.Organization;
            tbDomain.Text = connection.Domain;
            tbUserName.Text = connection.UserName;
            pbPassword.Password = connection.Password;
        }

        /// <summary>
        /// Set when the dialog is closed with OK.
        /// </summary>
        public ConnectionString ConnectionString { get; private set; }

        /// <summary>
        /// The dialog stays open until a server URL and an organization are given.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(tbServerUrl.Text) || string.IsNullOrWhiteSpace(tbOrganization.Text))
            {
                return;
            }
            ConnectionString = new ConnectionString()
            {
                ServerUrl = tbServerUrl.Text.Trim(),
                Organization = tbOrganization.Text.Trim(),
                Domain = tbDomain.Text,
                UserName = tbUserName.Text,
                Password = pbPassword.Password
            };
            DialogResult = true;
        }
    }
}
