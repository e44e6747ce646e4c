/*
 * Checks two things: that ConnectionString builds the service URL and the connection string from
 * its parts, and that RecentConnectionList keeps recent connections most recent first without
 * duplicates and saves them to its file.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.Wpf.Crm2011;
using Xunit;

public class ConnectionTests
{
    static ConnectionString Connection(string organization, string user)
    {
        return new ConnectionString() { ServerUrl = "http://localhost", Organization = organization, Domain = "CONTOSO", UserName = user, Password = "secret" };
    }

    [Fact]
    public void ConnectionStringNamesTheServiceAndTheCredentials()
    {
        var connection = Connection("Contoso", "sarah");
        Assert.Equal("http://localhost/Contoso/XRMServices/2011/Organization.svc", connection.OrganizationServiceUrl);
        // The string must have the same "Key=value; " form that CrmConnection.Parse splits on
        // semicolons and equals signs.
        Assert.Equal("Url=http://localhost/Contoso; Domain=CONTOSO; Username=sarah; Password=secret", connection.GetOrganizationCrmConnectionString());
    }

    [Fact]
    public async Task RecentConnectionsPutTheLatestFirstOnceAndReloadFromTheirFile()
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        try
        {
            var list = new RecentConnectionList(path);
            list.Opened("http://localhost", Connection("Contoso", "sarah"));
            list.Opened("http://localhost", Connection("Contoso", "simon"));
            // Reopening sarah moves her to the front and does not add a second entry, so the
            // expected order is sarah, then simon.
            list.Opened("http://localhost", Connection("Contoso", "sarah"));
            Assert.Equal(new[] { "sarah", "simon" }, list.Source.Select(f => f.connection.UserName));

            // A second list on the same path must read the entries back, order and password
            // included, with no explicit save between.
            var reloaded = new RecentConnectionList(path);
            await reloaded.ReloadAsync();
            Assert.Equal(new[] { "sarah", "simon" }, reloaded.Source.Select(f => f.connection.UserName));
            Assert.Equal("secret", reloaded.Source[0].connection.Password);
        }
        finally
        {
            // The temporary file is deleted even when an assertion fails, so no test leaves a file
            // behind.
            File.Delete(path);
        }
    }
}
