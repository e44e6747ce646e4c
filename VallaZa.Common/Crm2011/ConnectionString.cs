namespace VallaZa.Wpf.Crm2011
{
    /// <summary>
    /// Where and as whom to connect to an organization. Public setters and the parameterless
    /// constructor let XmlSerializer store it in the recent connections.
    /// </summary>
    public class ConnectionString
    {
        public string ServerUrl { get; set; }
        public string Organization { get; set; }
        public string Domain { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// The organization's SOAP endpoint, for example
        /// "http://crm/Contoso/XRMServices/2011/Organization.svc".
        /// </summary>
        public string OrganizationServiceUrl
        {
            get { return ServerUrl + "/" + Organization + "/XRMServices/2011/Organization.svc"; }
        }

        /// <summary>
        /// The connection string that CrmConnection.Parse reads.
        /// </summary>
        public string GetOrganizationCrmConnectionString()
        {
            return "Url=" + ServerUrl + "/" + Organization + "; Domain=" + Domain + "; Username=" + UserName + "; Password=" + Password;
        }
    }
}
