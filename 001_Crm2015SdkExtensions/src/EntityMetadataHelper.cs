/*
 * Caches entity metadata in a process-wide dictionary keyed by logical name and filter set, so
 * repeated lookups skip the service call. A lookup by name tries the exact key first, then the
 * same name cached with EntityFilters.All, and only then retrieves and stores the result. A lookup
 * by metadata id scans the cached values, and on a hit passes the found logical name back into the
 * name lookup. Both lookups share one lock and the static key fields.
 */
using Microsoft.Xrm.Client.Services;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Messages;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Crm2015SdkExtensions
{
    public static class EntityMetadataHelper
    {
        private static string _classFullName = "EntityMetadataHelper";

        private static Dictionary<Tuple<string, EntityFilters>, EntityMetadata> _entityMetadatas = new Dictionary<Tuple<string, EntityFilters>, EntityMetadata>();

        /// <summary>
        /// Scratch key fields shared by both lookups; they are written only while the dictionary
        /// lock is held.
        /// </summary>
        private static Tuple<string, EntityFilters> tuple;

        private static Tuple<string, EntityFilters> tupleAll;

        public static EntityMetadata GetMetadata(string entityName, EntityFilters entityFilters, OrganizationService organizationService)
        {
            lock (_entityMetadatas)
            {
                tuple = new Tuple<string, EntityFilters>(entityName, entityFilters);
                tupleAll = new Tuple<string, EntityFilters>(entityName, EntityFilters.All);

                if (_entityMetadatas.TryGetValue(tuple, out var cachedMetadata))
                {
                    return cachedMetadata;
                }
                // An All entry holds every metadata part, so it can answer any narrower filter
                // request for the same entity.
                if (_entityMetadatas.TryGetValue(tupleAll, out var cachedAllMetadata))
                {
                    return cachedAllMetadata;
                }

                var entityMetadata = organizationService.RetrieveEntity(entityName, entityFilters, false);
                // Stored under the requested filters, not All, so a later All request for this
                // entity still goes to the service.
                _entityMetadatas[tuple] = entityMetadata;
                return entityMetadata;
            }
        }

        public static EntityMetadata GetMetadata(Guid metadataId, EntityFilters entityFilters, OrganizationService organizationService)
        {
            EntityMetadata entityMetadata = null;
            lock (_entityMetadatas)
            {
                // Matches on id whatever filters an entry was cached with.
                entityMetadata = _entityMetadatas.Values.FirstOrDefault(e => e.MetadataId.HasValue && e.MetadataId.Value == metadataId);
            }

            if (entityMetadata == null)
            {
                var request = new RetrieveEntityRequest
                {
                    MetadataId = metadataId,
                    EntityFilters = entityFilters
                };

                // The lock is not held during this call, so two threads may fetch the same entity;
                // the indexer assignment below overwrites an existing key instead of throwing.
                var response = (RetrieveEntityResponse)organizationService.Execute(request);
                entityMetadata = response.EntityMetadata;

                lock (_entityMetadatas)
                {
                    tuple = new Tuple<string, EntityFilters>(entityMetadata.LogicalName, entityFilters);
                    _entityMetadatas[tuple] = entityMetadata;
                }

                return entityMetadata;
            }
            else
            {
                // The cached entry only supplies the logical name; for example, an entry cached
                // with Entity filters and a request for Attributes triggers a name-based fetch.
                return GetMetadata(entityMetadata.LogicalName,entityFilters,organizationService);
            }
        }
    }
}
