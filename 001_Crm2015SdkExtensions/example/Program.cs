/*
 * Sets up an in-memory organisation with account and contact entities, an account–contact
 * many-to-many link and three accounts, then prints what each helper returns against it. Entity
 * metadata is registered through Execute before GetMetadata asks for it, because retrieving
 * unknown metadata throws. Metadata is read by logical name with every filter and then by the
 * MetadataId that came back, and the ReferenceEquals output shows whether the second answer is the
 * cached object. Records are then read singly, in bulk by query and by fetch XML, and IsIntersect
 * is tried on the link entity and on a plain one.
 */
using System;
using Crm2015SdkExtensions;
using Microsoft.Xrm.Client.Services;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;

// The OrganizationService here is the in-memory stand-in from stubs/Microsoft.Xrm.Client.
var service = new OrganizationService();
service.Execute(new CreateEntityRequest { Entity = new EntityMetadata { LogicalName = "account", SchemaName = "Account" } });
service.Execute(new CreateEntityRequest { Entity = new EntityMetadata { LogicalName = "contact", SchemaName = "Contact" } });
service.Execute(new CreateManyToManyRequest
{
    IntersectEntitySchemaName = "AccountContact",
    ManyToManyRelationship = new ManyToManyRelationshipMetadata { SchemaName = "account_contact", IntersectEntityName = "accountcontact", Entity1LogicalName = "account", Entity2LogicalName = "contact" }
});
foreach (var name in new[] { "Contoso", "Fabrikam", "Northwind" })
    service.Create(new Entity("account") { ["name"] = name, ["city"] = name == "Contoso" ? "Oslo" : "Lima" });

var account = EntityMetadataHelper.GetMetadata("account", EntityFilters.All, service);
Console.WriteLine($"GetMetadata(\"account\"): {account.SchemaName}, id {account.MetadataId}");
var byId = EntityMetadataHelper.GetMetadata(account.MetadataId.Value, EntityFilters.Entity, service);
Console.WriteLine($"GetMetadata(id): {byId.LogicalName}, from cache: {ReferenceEquals(byId, account)}");

var filter = new FilterExpression();
filter.AddCondition("city", ConditionOperator.Equal, "Oslo");
var contoso = service.Retrieve("account", filter, new ColumnSet("name"));
Console.WriteLine($"Retrieve(city = Oslo): {contoso?["name"]}");

var all = service.RetrieveMultipleAll(new QueryExpression("account") { ColumnSet = new ColumnSet(true) });
Console.WriteLine($"RetrieveMultipleAll(QueryExpression): {all.Entities.Count} accounts");
var lima = service.RetrieveMultipleAll(new FetchExpression(
    "<fetch><entity name='account'><attribute name='name'/><filter><condition attribute='city' operator='eq' value='Lima'/></filter></entity></fetch>"));
Console.WriteLine($"RetrieveMultipleAll(FetchExpression, city = Lima): {lima.Entities.Count} accounts");

Console.WriteLine($"IsIntersect(\"accountcontact\"): {service.IsIntersect("accountcontact")}");
Console.WriteLine($"IsIntersect(\"contact\"): {service.IsIntersect("contact")}");
