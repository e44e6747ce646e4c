// Stand-in for the Microsoft.Xrm.Client library and the CRM 2011 server behind it: every request
// is answered from the organization that the connection's Url names (see CrmOrganization).
using System;
using System.Threading.Tasks;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Microsoft.Xrm.Client.Services
{
    public class OrganizationService
    {
        private CrmConnection _connection;

        public OrganizationService(CrmConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Answers the request as the connection's user, who must be known to the organization.
        /// </summary>
        public TResponse Execute<TResponse>(OrganizationRequest request) where TResponse : OrganizationResponse, new()
        {
            var organization = CrmOrganization.Open(_connection.Url);
            var response = new TResponse();
            lock (organization)
            {
                // Only the domain name is matched and the password is never checked here, whereas
                // a CRM server authenticates the connection's credentials.
                var user = organization.Authenticate(_connection.Domain + "\\" + _connection.Username);
                switch (request.RequestName)
                {
                    case "WhoAmI":
                        response.Results["UserId"] = user.Id;
                        response.Results["BusinessUnitId"] = ((EntityReference)user["businessunitid"]).Id;
                        response.Results["OrganizationId"] = organization.Id;
                        break;
                    case "RetrieveMultiple":
                        response.Results["EntityCollection"] = organization.RetrieveMultiple((QueryExpression)request["Query"]);
                        break;
                    case "RetrievePrivilegeSet":
                        response.Results["EntityCollection"] = new EntityCollection(organization.Privileges) { EntityName = "privilege" };
                        break;
                    case "RetrieveAllEntities":
                        response.Results["EntityMetadata"] = organization.Entities.ToArray();
                        break;
                    case "RetrieveRolePrivilegesRole":
                        response.Results["RolePrivileges"] = organization.RetrieveRolePrivileges((Guid)request["RoleId"]);
                        break;
                    case "ReplacePrivilegesRole":
                        organization.ReplaceRolePrivileges((Guid)request["RoleId"], (RolePrivilege[])request["Privileges"]);
                        break;
                    // Only these six requests are served here. A CRM server also answers other
                    // requests through Execute, such as Update and Delete.
                    default:
                        throw new NotSupportedException("The request " + request.RequestName + " is not served.");
                }
            }
            return response;
        }

        /// <summary>
        /// Execute, run off the calling thread.
        /// </summary>
        public Task<TResponse> ExecuteAsync<TResponse>(OrganizationRequest request) where TResponse : OrganizationResponse, new()
        {
            return Task.Run(() => Execute<TResponse>(request));
        }

        public Guid Create(Entity entity)
        {
            var organization = CrmOrganization.Open(_connection.Url);
            lock (organization)
            {
                organization.Authenticate(_connection.Domain + "\\" + _connection.Username);
                return organization.Create(entity);
            }
        }
    }
}
