// Stand-in for the CRM SDK's client extensions (Microsoft.Xrm.Client) and an in-memory CRM
// organisation: it keeps records and entity metadata in memory in place of a CRM server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using static Microsoft.Xrm.Client.EntityCollectionExtensions;

namespace Microsoft.Xrm.Client.Services
{
    public class OrganizationService
    {
        private const int DefaultPageSize = 5000;
        private readonly Dictionary<string, List<Entity>> _records = new Dictionary<string, List<Entity>>();
        private readonly List<EntityMetadata> _metadata = new List<EntityMetadata>();

        public Guid Create(Entity entity)
        {
            var record = Copy(entity);
            // Any Id already on the entity is replaced by a new one, while CRM keeps a supplied
            // Id.
            record.Id = Guid.NewGuid();
            if (!_records.TryGetValue(record.LogicalName, out var records))
                _records[record.LogicalName] = records = new List<Entity>();
            records.Add(record);
            return record.Id;
        }

        public OrganizationResponse Execute(OrganizationRequest request)
        {
            switch (request)
            {
                case CreateEntityRequest create:
                    return new CreateEntityResponse { Results = { ["EntityId"] = Register(create.Entity, false) } };
                case CreateManyToManyRequest create:
                    var intersect = new EntityMetadata
                    {
                        LogicalName = create.ManyToManyRelationship.IntersectEntityName,
                        SchemaName = create.IntersectEntitySchemaName
                    };
                    Register(intersect, true);
                    return new CreateManyToManyResponse { Results = { ["ManyToManyRelationshipId"] = Guid.NewGuid() } };
                case RetrieveEntityRequest retrieve:
                    var found = _metadata.FirstOrDefault(m => retrieve.MetadataId != Guid.Empty
                        ? m.MetadataId == retrieve.MetadataId
                        : m.LogicalName == retrieve.LogicalName)
                        ?? throw new InvalidOperationException($"Entity '{retrieve.LogicalName ?? retrieve.MetadataId.ToString()}' does not exist.");
                    // EntityFilters and RetrieveAsIfPublished are ignored, so the whole stored
                    // metadata comes back, where CRM fills only the parts the filters ask for.
                    return new RetrieveEntityResponse { Results = { ["EntityMetadata"] = Copy(found) } };
                default:
                    // Requests other than the three cases above throw, unlike a CRM server.
                    throw new NotSupportedException(request.RequestName);
            }
        }

        private Guid Register(EntityMetadata entityMetadata, bool isIntersect)
        {
            var stored = Copy(entityMetadata);
            stored.MetadataId = Guid.NewGuid();
            // The setter is not public: the server alone decides whether an entity is a link table.
            typeof(EntityMetadata).GetProperty(nameof(EntityMetadata.IsIntersect)).SetValue(stored, isIntersect);
            _metadata.Add(stored);
            return stored.MetadataId.Value;
        }

        public EntityMetadata RetrieveEntity(string logicalName, EntityFilters entityFilters, bool retrieveAsIfPublished)
        {
            var request = new RetrieveEntityRequest { LogicalName = logicalName, EntityFilters = entityFilters, RetrieveAsIfPublished = retrieveAsIfPublished };
            return ((RetrieveEntityResponse)Execute(request)).EntityMetadata;
        }

        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            // Only a QueryExpression gets through this cast; CRM also answers FetchExpression and
            // QueryByAttribute queries.
            var queryExpression = (QueryExpression)query;
            _records.TryGetValue(queryExpression.EntityName, out var records);
            var matches = (records ?? new List<Entity>()).Where(e => Matches(e, queryExpression.Criteria)).ToList();

            var paging = queryExpression.PageInfo;
            var pageSize = paging.Count == 0 ? DefaultPageSize : paging.Count;
            // The paging cookie is just the text of the last returned record's Id, not CRM's XML
            // cookie.
            var start = string.IsNullOrEmpty(paging.PagingCookie)
                ? (Math.Max(paging.PageNumber, 1) - 1) * pageSize
                : matches.FindIndex(e => e.Id.ToString() == paging.PagingCookie) + 1;
            var page = matches.Skip(start).Take(pageSize).ToList();

            var result = new EntityCollection
            {
                EntityName = queryExpression.EntityName,
                MoreRecords = start + page.Count < matches.Count,
                PagingCookie = page.Count > 0 ? page[page.Count - 1].Id.ToString() : null
            };
            foreach (var record in page)
            {
                var copy = new Entity(record.LogicalName, record.Id);
                foreach (var attribute in record.Attributes)
                {
                    if (queryExpression.ColumnSet.AllColumns || queryExpression.ColumnSet.Columns.Contains(attribute.Key))
                        copy[attribute.Key] = attribute.Value;
                }
                result.Entities.Add(copy);
            }
            return result;
        }

        private static bool Matches(Entity entity, FilterExpression filter)
        {
            var results = filter.Conditions.Select(c => Matches(entity, c))
                .Concat(filter.Filters.Select(f => Matches(entity, f)));
            return filter.FilterOperator == LogicalOperator.And ? results.All(r => r) : !results.Any() || results.Any(r => r);
        }

        private static bool Matches(Entity entity, ConditionExpression condition)
        {
            var value = entity.Contains(condition.AttributeName) ? entity[condition.AttributeName] : null;
            switch (condition.Operator)
            {
                case ConditionOperator.Null: return value == null;
                case ConditionOperator.NotNull: return value != null;
                case ConditionOperator.Equal: return value != null && AreEqual(value, condition.Values[0]);
                case ConditionOperator.NotEqual: return value != null && !AreEqual(value, condition.Values[0]);
                // Only these four operators work; CRM supports many more.
                default: throw new NotSupportedException(condition.Operator.ToString());
            }
        }

        // Fetch XML carries every value as text, so values are compared by their invariant text.
        private static bool AreEqual(object value, object conditionValue)
        {
            return string.Equals(Convert.ToString(value, CultureInfo.InvariantCulture),
                Convert.ToString(conditionValue, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }

        public QueryExpression FetchXmlToQueryExpression(string fetchXml)
        {
            var fetch = XElement.Parse(fetchXml);
            var entity = fetch.Element("entity");
            var query = new QueryExpression((string)entity.Attribute("name"))
            {
                Criteria = ToFilter(entity),
                ColumnSet = entity.Element("all-attributes") != null
                    ? new ColumnSet(true)
                    : new ColumnSet(entity.Elements("attribute").Select(a => (string)a.Attribute("name")).ToArray())
            };
            query.PageInfo.Count = (int?)fetch.Attribute("count") ?? 0;
            query.PageInfo.PageNumber = (int?)fetch.Attribute("page") ?? 0;
            return query;
        }

        private static readonly Dictionary<string, ConditionOperator> Operators = new Dictionary<string, ConditionOperator>
        {
            ["eq"] = ConditionOperator.Equal,
            ["ne"] = ConditionOperator.NotEqual,
            ["null"] = ConditionOperator.Null,
            ["not-null"] = ConditionOperator.NotNull
        };

        // The <entity> element reads as an "and" filter holding its top-level filters.
        private static FilterExpression ToFilter(XElement element)
        {
            var filter = new FilterExpression((string)element.Attribute("type") == "or" ? LogicalOperator.Or : LogicalOperator.And);
            // Only condition and nested filter elements are read, so link-entity and order
            // elements drop out, which CRM's conversion keeps.
            foreach (var condition in element.Elements("condition"))
            {
                var op = (string)condition.Attribute("operator");
                if (!Operators.TryGetValue(op, out var conditionOperator))
                    throw new NotSupportedException(op);
                var values = condition.Attribute("value") is XAttribute value ? new object[] { value.Value } : new object[0];
                filter.AddCondition((string)condition.Attribute("attribute"), conditionOperator, values);
            }
            foreach (var nested in element.Elements("filter"))
                filter.AddFilter(ToFilter(nested));
            return filter;
        }
    }
}
