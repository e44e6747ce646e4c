using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace VallaZa.Wpf.Crm2011
{
    /// <summary>
    /// One recent connection: the title shown and the connection it opens.
    /// </summary>
    public class RecentConnection
    {
        public string Title { get; set; }
        public ConnectionString connection { get; set; }
    }

    /// <summary>
    /// The connections opened lately, newest first, kept in an XML file.
    /// </summary>
    public class RecentConnectionList
    {
        private string _path;
        private ObservableCollection<RecentConnection> _source = new ObservableCollection<RecentConnection>();

        public RecentConnectionList(string path)
        {
            _path = path;
        }

        public ObservableCollection<RecentConnection> Source { get { return _source; } }

        /// <summary>
        /// Puts the connection first, dropping an earlier entry for the same organization and
        /// user, and saves the list.
        /// </summary>
        public void Opened(string title, ConnectionString connection)
        {
            foreach (var item in Source.Where(f => f.connection.OrganizationServiceUrl == connection.OrganizationServiceUrl
                && f.connection.Domain == connection.Domain && f.connection.UserName == connection.UserName).ToList())
            {
                Source.Remove(item);
            }
            Source.Insert(0, new RecentConnection() { Title = title, connection = connection });

            using (var stream = File.Create(_path))
            {
                new XmlSerializer(typeof(List<RecentConnection>)).Serialize(stream, Source.ToList());
            }
        }

        /// <summary>
        /// Reads the file, when there is one, off the calling thread, then replaces the list with
        /// what it holds.
        /// </summary>
        public async Task ReloadAsync()
        {
            if (!File.Exists(_path))
            {
                return;
            }
            var items = await Task.Run(() =>
            {
                using (var stream = File.OpenRead(_path))
                {
                    return (List<RecentConnection>)new XmlSerializer(typeof(List<RecentConnection>)).Deserialize(stream);
                }
            });
            Source.Clear();
            foreach (var item in items)
            {
                Source.Add(item);
            }
        }
    }
}
