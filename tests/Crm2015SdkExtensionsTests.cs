/*
 * Checks the metadata cache, single-record retrieval, reading across pages and intersect detection
 * against the in-memory OrganizationService. The two paging tests share one static service of 5005
 * tasks that they only read, while every other test builds its own service. Assert.Same serves as
 * the cache check: the service returns a fresh copy of the metadata on each retrieval, so getting
 * the same object twice means the second answer never reached the service.
 */
using System.Linq;
using Crm2015SdkExtensions;
using Microsoft.Xrm.Client.Services;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using Xunit;

namespace Tests
{
    // The metadata cache is static and keyed by entity name, so each test registers names of its own.
    public class Crm2015SdkExtensionsTests
    {
        // 5003 open tasks, more than one page of 5000, and two closed ones.
        private static readonly OrganizationService Tasks = CreateTasks();

        /// <summary>
        /// Indices 0 to 5002 are open (5003 records) and 5003 and 5004 are closed, so with the
        /// default page of 5000 the open query needs a full page and then a page of 3.
        /// </summary>
        private static OrganizationService CreateTasks()
        {
            var service = new OrganizationService();
            for (var i = 0; i < 5005; i++)
                service.Create(new Entity("task") { ["subject"] = "Task " + i, ["status"] = i < 5003 ? "open" : "closed" });
            return service;
        }

        /// <summary>
        /// Each name becomes both the logical and the schema name, and each registration gets a new
        /// MetadataId.
        /// </summary>
        private static OrganizationService ServiceWithEntities(params string[] logicalNames)
        {
            var service = new OrganizationService();
            foreach (var logicalName in logicalNames)
                service.Execute(new CreateEntityRequest { Entity = new EntityMetadata { LogicalName = logicalName, SchemaName = logicalName } });
            return service;
        }

        [Fact]
        public void GetMetadataByNameIsFetchedOnceAndAnAllFilterEntryAnswersNarrowerRequests()
        {
            var service = ServiceWithEntities("account", "contact");

            var account = EntityMetadataHelper.GetMetadata("account", EntityFilters.Entity, service);
            Assert.Equal("account", account.LogicalName);
            Assert.Same(account, EntityMetadataHelper.GetMetadata("account", EntityFilters.Entity, service));

            var contact = EntityMetadataHelper.GetMetadata("contact", EntityFilters.All, service);
            // Attributes is narrower than All, so the entry cached for All is expected to answer
            // it.
            Assert.Same(contact, EntityMetadataHelper.GetMetadata("contact", EntityFilters.Attributes, service));
        }

        [Fact]
        public void GetMetadataByIdIsAnsweredThroughTheCache()
        {
            var service = ServiceWithEntities("lead");
            // The id comes straight from the service, so the helper first meets lead through the
            // by-id call; no other test here registers lead.
            var metadataId = service.RetrieveEntity("lead", EntityFilters.Entity, false).MetadataId.Value;

            var lead = EntityMetadataHelper.GetMetadata(metadataId, EntityFilters.Entity, service);

            Assert.Equal("lead", lead.LogicalName);
            Assert.Same(lead, EntityMetadataHelper.GetMetadata(metadataId, EntityFilters.Entity, service));
        }

        [Fact]
        public void RetrieveReturnsTheSingleMatchWithTheAskedColumnsElseNull()
        {
            var service = new OrganizationService();
            service.Create(new Entity("account") { ["name"] = "Contoso", ["city"] = "Oslo" });
            service.Create(new Entity("account") { ["name"] = "Fabrikam", ["city"] = "Lima" });
            service.Create(new Entity("account") { ["name"] = "Northwind", ["city"] = "Lima" });
            FilterExpression CityIs(string city)
            {
                var filter = new FilterExpression();
                filter.AddCondition("city", ConditionOperator.Equal, city);
                return filter;
            }

            var contoso = service.Retrieve("account", CityIs("Oslo"), new ColumnSet("name"));

            Assert.Equal("Contoso", contoso["name"]);
            Assert.False(contoso.Contains("city"));
            Assert.Null(service.Retrieve("account", CityIs("Rome"), new ColumnSet("name")));
            // Rome matches nothing and Lima matches two accounts, and the test expects null for
            // both.
            Assert.Null(service.Retrieve("account", CityIs("Lima"), new ColumnSet("name")));
        }

        [Fact]
        public void RetrieveMultipleAllQueryExpressionReadsEveryPageUnlessAPageSizeIsSet()
        {
            var all = Tasks.RetrieveMultipleAll(new QueryExpression("task") { ColumnSet = new ColumnSet("subject") });
            Assert.Equal(5005, all.Entities.Count);
            // Distinct ids show that no record is repeated or lost at the page boundary after
            // 5000.
            Assert.Equal(5005, all.Entities.Select(e => e.Id).Distinct().Count());

            // A page size set by the caller is expected to limit the result to that one page of
            // 10.
            var firstPage = new QueryExpression("task") { PageInfo = new PagingInfo { Count = 10, PageNumber = 1 } };
            Assert.Equal(10, Tasks.RetrieveMultipleAll(firstPage).Entities.Count);
        }

        [Fact]
        public void RetrieveMultipleAllFetchExpressionReadsEveryMatchingPage()
        {
            var open = Tasks.RetrieveMultipleAll(new FetchExpression(
                "<fetch><entity name='task'><attribute name='subject'/><filter><condition attribute='status' operator='eq' value='open'/></filter></entity></fetch>"));

            Assert.Equal(5003, open.Entities.Count);
            // Records come back in insertion order, and the last open one is index 5002.
            Assert.Equal("Task 5002", open.Entities.Last()["subject"]);
        }

        [Fact]
        public void IsIntersectIsTrueOnlyForAManyToManyLinkEntity()
        {
            var service = ServiceWithEntities("opportunity", "competitor");
            service.Execute(new CreateManyToManyRequest
            {
                IntersectEntitySchemaName = "opportunitycompetitors",
                ManyToManyRelationship = new ManyToManyRelationshipMetadata { SchemaName = "opportunitycompetitors_association", IntersectEntityName = "opportunitycompetitors", Entity1LogicalName = "opportunity", Entity2LogicalName = "competitor" }
            });

            // Only the entity made by CreateManyToManyRequest is registered as intersect;
            // CreateEntityRequest registers opportunity as not intersect.
            Assert.True(service.IsIntersect("opportunitycompetitors"));
            Assert.False(service.IsIntersect("opportunity"));
        }
    }
}
