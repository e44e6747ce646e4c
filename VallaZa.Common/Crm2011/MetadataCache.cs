using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xrm.Client.Services;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;

namespace VallaZa.Wpf.Crm2011
{
    /// <summary>
    /// Every entity's metadata, kept per organization service URL.
    /// </summary>
    public static class MetadataCache
    {
        private static Dictionary<string, EntityMetadata[]> _entities = new Dictionary<string, EntityMetadata[]>();

        /// <summary>
        /// Retrieves the metadata of every entity and keeps it under the URL.
        /// </summary>
        public static async Task LoadAllEntities(string organizationServiceUrl, OrganizationService service)
        {
            var response = await service.ExecuteAsync<RetrieveAllEntitiesResponse>(new RetrieveAllEntitiesRequest()
            {
                EntityFilters = EntityFilters.Entity
            });
            lock (_entities)
            {
                _entities[organizationServiceUrl] = response.EntityMetadata;
            }
        }
    }
}
