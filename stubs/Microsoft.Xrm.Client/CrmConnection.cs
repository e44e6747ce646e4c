// Stand-in for the Microsoft.Xrm.Client library and the CRM 2011 server behind it: a connection
// is the parsed connection string, nothing more.
using System;
using System.Collections.Generic;

namespace Microsoft.Xrm.Client
{
    /// <summary>
    /// The parts of a connection string such as
    /// "Url=http://localhost/Contoso; Domain=CONTOSO; Username=sarah; Password=...".
    /// </summary>
    public class CrmConnection
    {
        public string Url { get; private set; }
        public string Domain { get; private set; }
        public string Username { get; private set; }
        public string Password { get; private set; }

        public static CrmConnection Parse(string connectionString)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var part in connectionString.Split(';'))
            {
                var index = part.IndexOf('=');
                if (index > 0)
                {
                    values[part.Substring(0, index).Trim()] = part.Substring(index + 1).Trim();
                }
            }
            if (!values.ContainsKey("Url"))
            {
                throw new FormatException("The connection string has no Url.");
            }
            string value;
            return new CrmConnection()
            {
                Url = values["Url"],
                Domain = values.TryGetValue("Domain", out value) ? value : string.Empty,
                Username = values.TryGetValue("Username", out value) ? value : string.Empty,
                Password = values.TryGetValue("Password", out value) ? value : string.Empty
            };
        }
    }
}
