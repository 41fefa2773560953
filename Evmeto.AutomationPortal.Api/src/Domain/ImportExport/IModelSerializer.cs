/*
 * Declares the two-way conversion between domain model lists and portal export content. Each
 * Serialize method takes the items together with the triggers, webhooks and headers that belong to
 * them, and returns a Result wrapping an Export. Each Deserialize method takes an import payload
 * and returns the matching ImportExport bundle, with no Result wrapper. ParentType is passed with
 * parentUniqueId to SerializeOfferings, marking whether that id belongs to a service or a folder.
 */
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Domain.ImportExport;

public interface IModelSerializer
{
	/// <summary>
	/// Service and Query are written with their full Common.Domain.Model prefix because this
	/// enclosing namespace also contains Service and Query namespaces, and a bare name would bind
	/// to those namespaces.
	/// </summary>
	Task<Result<Export>> SerializeServices(List<Common.Domain.Model.Service> services, List<RootIntegrationTrigger> rootIntegrationTriggers, List<WebhookIntegration> webhookIntegrations, List<WebhookIntegrationHeader> webhookIntegrationHeaders);
	Task<Result<Export>> SerializeOfferings(Guid parentUniqueId, ParentType parentType, List<Offering> offerings, List<ServiceIntegrationTrigger> serviceIntegrationTriggers, List<OfferingIntegrationTrigger> folderIntegrationTriggers, List<WebhookIntegration> webhookIntegrations, List<WebhookIntegrationHeader> webhookIntegrationHeaders);
	Task<Result<Export>> SerializeFields(Guid offeringUniqueId, List<Field> fields, List<Common.Domain.Model.Query> queries, List<OfferingIntegrationTrigger> offeringIntegrationTriggers, List<WebhookIntegration> webhookIntegrations, List<WebhookIntegrationHeader> webhookIntegrationHeaders);
	Task<Result<Export>> SerializeDbConnections(List<DatabaseConnection> dbConnections);
	Task<Result<Export>> SerializeDbQueries(List<Common.Domain.Model.Query> queries);
	Task<Result<Export>> SerializeLists(List<List> lists);
	/// <summary>
	/// Unlike the offering and field serializers, the parent id here is nullable, so wiki items can
	/// be serialized without a parent.
	/// </summary>
	Task<Result<Export>> SerializeWikiItems(Guid? parentUniqueId, List<WikiItem> wikiItems);
	Task<Result<Export>> SerializeFeedback(List<Feedback> feedback);
	Task<Result<Export>> SerializeLogs(List<Log> logs);
	Task<Result<Export>> SerializeWebhooks(List<WebhookIntegration> webhooks);

	Task<ServiceImportExport> DeserializeServices(ServiceImport import);
	Task<OfferingImportExport> DeserializeOfferings(OfferingImport import);
	Task<FieldImportExport> DeserializeFields(FieldImport import);
	Task<DbConnectionImportExport> DeserializeDbConnections(DbConnectionImport import);
	Task<DbQueryImportExport> DeserializeQueries(DbQueryImport import);
	Task<ListImportExport> DeserializeLists(ListImport import);
	Task<WikiItemImportExport> DeserializeWikiItems(WikiItemImport import);
	Task<WebhookIntegrationImportExport> DeserializeWebhooks(WebhookIntegrationImport import);
}

/// <summary>
/// Only two parents are possible; code that switches on this enum must handle both.
/// </summary>
public enum ParentType
{
	Service,
	Folder,
}
