/*
 * Adds query helpers to OrganizationService: fetching a single record by filter, reading every
 * page of a query, and checking whether an entity is an intersect entity. Fetch XML queries are
 * converted to QueryExpression so both overloads share one paging loop. The intersect check reads
 * its metadata through EntityMetadataHelper's cache.
 */
using Microsoft.Xrm.Client;
using Microsoft.Xrm.Client.Services;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using System.Collections.Generic;

namespace Crm2015SdkExtensions
{
    public static class OrganizationServiceExtensions
    {
        public static Entity Retrieve(this OrganizationService organizationService, string entityName, FilterExpression filterExpression, ColumnSet columnSet)
        {
            var queryExpression = new QueryExpression
            {
                EntityName = entityName,
                ColumnSet = columnSet,
                Criteria = filterExpression
            };

            var entityCollection = organizationService.RetrieveMultiple(queryExpression);
            // Zero matches and several matches both give null, so callers cannot tell those two
            // cases apart.
            if (entityCollection.Entities.Count == 1)
            {
                return entityCollection[0];
            }
            else
            {
                return null;
            }
        }

        public static EntityCollection RetrieveMultipleAll(this OrganizationService organizationService, QueryExpression queryExpression)
        {
            var ret = organizationService.RetrieveMultiple(queryExpression);

            EntityCollection allEntityCollection = null;
            // Paging runs only when the caller set no page size; with an explicit Count, just the
            // first page is returned.
            if (queryExpression.PageInfo.Count == 0)
            {
                allEntityCollection = ret.Clone(true);
                while (ret.MoreRecords)
                {
                    // This changes the caller's QueryExpression. PageNumber rises from the
                    // caller's starting value, so a query that returns three pages makes two extra
                    // calls.
                    queryExpression.PageInfo.PageNumber += 1;
                    // The cookie from the previous page lets the server continue from where that
                    // page ended.
                    queryExpression.PageInfo.PagingCookie = ret.PagingCookie;
                    ret = organizationService.RetrieveMultiple(queryExpression);
                    allEntityCollection.Entities.AddRange(ret.Entities);
                }

                ret = allEntityCollection.Clone(true);
            }

            return ret;
        }

        public static EntityCollection RetrieveMultipleAll(this OrganizationService organizationService, FetchExpression fetchExpression)
        {
            var queryExpression = organizationService.FetchXmlToQueryExpression(fetchExpression.Query);
            return organizationService.RetrieveMultipleAll(queryExpression);
        }

        public static bool IsIntersect(this OrganizationService organizationService, string entityName)
        {
            var entityMetadata = EntityMetadataHelper.GetMetadata(entityName, EntityFilters.Entity, organizationService);
            // IsIntersect is nullable; null is treated as not intersect.
            if (entityMetadata.IsIntersect != null)
            {
                return entityMetadata.IsIntersect.Value;
            }

            return false;
        }
    }
}
