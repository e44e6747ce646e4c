// Stand-in for the CRM 2011 server behind Microsoft.Xrm.Client: one organization, read from the
// data file of its name beside this assembly (Contoso.xml serves Contoso). Changes stay in memory
// while the process runs, shared by every OrganizationService on the organization.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;

namespace Microsoft.Xrm.Client.Services
{
    internal class CrmOrganization
    {
        private static Dictionary<string, CrmOrganization> _organizations = new Dictionary<string, CrmOrganization>(StringComparer.OrdinalIgnoreCase);

        public Guid Id { get; private set; }
        public List<Entity> Privileges { get; private set; }
        public List<EntityMetadata> Entities { get; private set; }
        private Dictionary<string, List<Entity>> _records = new Dictionary<string, List<Entity>>();
        private Dictionary<Guid, List<RolePrivilege>> _rolePrivileges = new Dictionary<Guid, List<RolePrivilege>>();

        /// <summary>
        /// The organization named by the last segment of the URL, loaded once a process.
        /// </summary>
        public static CrmOrganization Open(string url)
        {
            var name = url.TrimEnd('/').Split('/').Last();
            lock (_organizations)
            {
                CrmOrganization organization;
                if (!_organizations.TryGetValue(name, out organization))
                {
                    var path = Path.Combine(Path.GetDirectoryName(typeof(CrmOrganization).Assembly.Location), name + ".xml");
                    if (!File.Exists(path))
                    {
                        throw new InvalidOperationException("The organization '" + name + "' does not exist on " + url + ".");
                    }
                    organization = new CrmOrganization(XDocument.Load(path).Root);
                    _organizations[name] = organization;
                }
                return organization;
            }
        }

        private CrmOrganization(XElement data)
        {
            Id = (Guid)data.Attribute("id");
            Privileges = new List<Entity>();
            Entities = new List<EntityMetadata>();
            foreach (var e in data.Elements("businessunit"))
            {
                var record = Record("businessunit", e, "name");
                if (e.Attribute("parentbusinessunitid") != null)
                {
                    record["parentbusinessunitid"] = new EntityReference("businessunit", (Guid)e.Attribute("parentbusinessunitid"));
                }
            }
            foreach (var e in data.Elements("entity"))
            {
                var metadata = new EntityMetadata() { LogicalName = (string)e.Attribute("logicalname") };
                metadata.DisplayName = new Label() { UserLocalizedLabel = new LocalizedLabel((string)e.Attribute("displayname"), 1033) };
                Set(metadata, "IsCustomEntity", (bool?)e.Attribute("iscustomentity"));
                Set(metadata, "ObjectTypeCode", (int?)e.Attribute("objecttypecode"));
                Set(metadata, "Privileges", e.Elements("privilege").Select(p =>
                {
                    var privilege = (SecurityPrivilegeMetadata)Activator.CreateInstance(typeof(SecurityPrivilegeMetadata), true);
                    Set(privilege, "PrivilegeId", (Guid)p.Attribute("id"));
                    Set(privilege, "Name", (string)p.Attribute("name"));
                    Set(privilege, "PrivilegeType", Enum.Parse(typeof(PrivilegeType), (string)p.Attribute("type")));
                    foreach (var depth in new[] { "Basic", "Local", "Deep", "Global" })
                    {
                        Set(privilege, "CanBe" + depth, CanBe(p, depth));
                    }
                    return privilege;
                }).ToArray());
                Entities.Add(metadata);
            }
            foreach (var p in data.Elements("entity").Elements("privilege").Concat(data.Elements("privilege")))
            {
                var privilege = new Entity("privilege", (Guid)p.Attribute("id"));
                privilege["privilegeid"] = privilege.Id;
                privilege["name"] = (string)p.Attribute("name");
                foreach (var depth in new[] { "Basic", "Local", "Deep", "Global" })
                {
                    privilege["canbe" + depth.ToLowerInvariant()] = CanBe(p, depth);
                }
                Privileges.Add(privilege);
            }
            foreach (var e in data.Elements("role"))
            {
                var role = Record("role", e, "name");
                role["businessunitid"] = new EntityReference("businessunit", (Guid)e.Attribute("businessunitid"));
                role["iscustomizable"] = new BooleanManagedProperty((bool)e.Attribute("iscustomizable"));
                if (e.Attribute("parentroleid") != null)
                {
                    role["parentroleid"] = new EntityReference("role", (Guid)e.Attribute("parentroleid"));
                }
                _rolePrivileges[role.Id] = e.Elements("privilege").Select(p => new RolePrivilege(
                    (PrivilegeDepth)Enum.Parse(typeof(PrivilegeDepth), (string)p.Attribute("depth")),
                    Privileges.Single(f => (string)f["name"] == (string)p.Attribute("name")).Id,
                    ((EntityReference)role["businessunitid"]).Id)).ToList();
            }
            foreach (var e in data.Elements("systemuser"))
            {
                var user = Record("systemuser", e, "fullname", "domainname");
                user["businessunitid"] = new EntityReference("businessunit", (Guid)e.Attribute("businessunitid"));
                foreach (var r in e.Elements("role"))
                {
                    var userRole = new Entity("systemuserroles");
                    userRole["systemuserid"] = user.Id;
                    userRole["roleid"] = (Guid)r.Attribute("id");
                    Records("systemuserroles").Add(userRole);
                }
            }
        }

        private static bool CanBe(XElement privilege, string depth)
        {
            return ((string)privilege.Attribute("canbe")).Split(' ').Contains(depth);
        }

        /// <summary>
        /// SDK metadata keeps its setters and constructors from the public; the server fills them
        /// all the same.
        /// </summary>
        private static void Set(object target, string property, object value)
        {
            target.GetType().GetProperty(property).SetValue(target, value, null);
        }

        private List<Entity> Records(string entityName)
        {
            if (!_records.ContainsKey(entityName))
            {
                _records[entityName] = new List<Entity>();
            }
            return _records[entityName];
        }

        /// <summary>
        /// A record with its id and the named string attributes of the element.
        /// </summary>
        private Entity Record(string entityName, XElement e, params string[] attributes)
        {
            var record = new Entity(entityName, (Guid)e.Attribute("id"));
            record[entityName + "id"] = record.Id;
            foreach (var attribute in attributes)
            {
                record[attribute] = (string)e.Attribute(attribute);
            }
            Records(entityName).Add(record);
            return record;
        }

        /// <summary>
        /// The user whose domain name is given; an unknown one is refused, as a failed login is.
        /// </summary>
        public Entity Authenticate(string domainName)
        {
            var user = Records("systemuser").FirstOrDefault(f => string.Equals((string)f["domainname"], domainName, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                throw new System.Security.SecurityException("The caller " + domainName + " was not authenticated by the service.");
            }
            return user;
        }

        public EntityCollection RetrieveMultiple(QueryExpression query)
        {
            // Only the top-level conditions are read, all joined as if by And.
            // Criteria.FilterOperator, nested Filters and LinkEntities are ignored here, while a
            // CRM server applies them.
            var records = Records(query.EntityName).Where(r => query.Criteria.Conditions.All(c => Matches(r, c)));
            foreach (var order in query.Orders)
            {
                var attribute = order.AttributeName;
                var ordered = records as IOrderedEnumerable<Entity>;
                Func<Entity, object> key = f => Plain(f.Contains(attribute) ? f[attribute] : null);
                if (order.OrderType == OrderType.Ascending)
                {
                    records = ordered == null ? records.OrderBy(key) : ordered.ThenBy(key);
                }
                else
                {
                    records = ordered == null ? records.OrderByDescending(key) : ordered.ThenByDescending(key);
                }
            }
            var result = new EntityCollection() { EntityName = query.EntityName };
            foreach (var record in records)
            {
                var copy = new Entity(record.LogicalName, record.Id);
                foreach (var attribute in record.Attributes.Where(f => query.ColumnSet.AllColumns || query.ColumnSet.Columns.Contains(f.Key)))
                {
                    copy[attribute.Key] = attribute.Value;
                }
                result.Entities.Add(copy);
            }
            return result;
        }

        private static bool Matches(Entity record, ConditionExpression condition)
        {
            var value = Plain(record.Contains(condition.AttributeName) ? record[condition.AttributeName] : null);
            switch (condition.Operator)
            {
                case ConditionOperator.Equal:
                    return Equals(value, condition.Values[0]);
                case ConditionOperator.Null:
                    return value == null;
                case ConditionOperator.Like:
                    var pattern = "^" + Regex.Escape(condition.Values[0].ToString()).Replace("%", ".*").Replace("_", ".") + "$";
                    return value != null && Regex.IsMatch(value.ToString(), pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                // Only Equal, Null and Like are served here. A CRM server also serves other
                // operators such as NotEqual and In.
                default:
                    throw new NotSupportedException("The condition operator " + condition.Operator + " is not served.");
            }
        }

        /// <summary>
        /// The simple value an attribute is compared by: a reference's id, a managed property's
        /// value.
        /// </summary>
        private static object Plain(object value)
        {
            if (value is EntityReference)
            {
                return ((EntityReference)value).Id;
            }
            if (value is BooleanManagedProperty)
            {
                return ((BooleanManagedProperty)value).Value;
            }
            return value;
        }

        /// <summary>
        /// Stores a copy of the record; a role starts customizable and with no privileges.
        /// </summary>
        public Guid Create(Entity entity)
        {
            // Any logical name and any attributes are stored here without being checked against
            // the entity metadata. A CRM server rejects an unknown entity or attribute.
            var record = new Entity(entity.LogicalName, entity.Id == Guid.Empty ? Guid.NewGuid() : entity.Id);
            foreach (var attribute in entity.Attributes)
            {
                record[attribute.Key] = attribute.Value;
            }
            record[record.LogicalName + "id"] = record.Id;
            if (record.LogicalName == "role")
            {
                if (!record.Contains("iscustomizable"))
                {
                    record["iscustomizable"] = new BooleanManagedProperty(true);
                }
                _rolePrivileges[record.Id] = new List<RolePrivilege>();
            }
            Records(record.LogicalName).Add(record);
            return record.Id;
        }

        public RolePrivilege[] RetrieveRolePrivileges(Guid roleId)
        {
            return RolePrivileges(roleId).Select(f => new RolePrivilege(f.Depth, f.PrivilegeId, f.BusinessUnitId)).ToArray();
        }

        public void ReplaceRolePrivileges(Guid roleId, RolePrivilege[] privileges)
        {
            // An unknown role throws here.
            RolePrivileges(roleId);
            _rolePrivileges[roleId] = privileges.Select(f => new RolePrivilege(f.Depth, f.PrivilegeId, f.BusinessUnitId)).ToList();
        }

        private List<RolePrivilege> RolePrivileges(Guid roleId)
        {
            if (!_rolePrivileges.ContainsKey(roleId))
            {
                throw new InvalidOperationException("role With Id = " + roleId + " Does Not Exist");
            }
            return _rolePrivileges[roleId];
        }
    }
}
