/*
 * Registers the AutoMapper profile that turns domain models, and the result and query-result
 * wrappers around them, into the resource types the API returns. The constructor only declares
 * maps; AutoMapper applies them later, whenever a caller maps an object to one of the destination
 * types. The wrapper maps at the top map their inner items through the element maps at the bottom,
 * so adding a wrapper map needs a matching element map. Some element maps read values from the
 * mapping context's Items, so callers must supply those keys for the item and for any wrapper
 * holding it.
 */
using AutoMapper;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Permission;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.Management.Common.DotNet.Model;

namespace Evmeto.AutomationPortal.Api.Mapping
{
    using Query = Evmeto.AutomationPortal.Common.Domain.Model.Query;
    using Service = Evmeto.AutomationPortal.Common.Domain.Model.Service;
    /// <summary>
    /// The Query and Service aliases above pin those names to the Common domain models, so every
    /// Query and Service in these maps means those types.
    /// </summary>
    public class ModelToResourceProfile : Profile
    {
        /// <summary>
        /// AutoMapper builds the configuration from all maps at once, so the order of these
        /// CreateMap calls does not decide which map is used.
        /// </summary>
        public ModelToResourceProfile()
        {
            // Results
            CreateMap<Result<ConfigSettings>, ResultResource<ConfigSettingsResource>>();

            CreateMap<Result<DatabaseConnection>, ResultResource<DbConnectionResource>>();

            CreateMap<Result<Export>, ResultResource<ExportResource>>();

            CreateMap<Result<Favorite>, ResultResource<FavoriteResource>>();

            CreateMap<Result<Feedback>, ResultResource<FeedbackResource>>();

            CreateMap<Result<Field>, ResultResource<FieldResource>>();

            CreateMap<Result<FieldParameter>, ResultResource<QueryFieldParameterResource>>();

            CreateMap<Result<FileContent>, ResultResource<FileContentResource>>();

            // FileContent has two result maps; the destination type the caller asks for picks
            // between the full content resource and the info-only one.
            CreateMap<Result<FileContent>, ResultResource<FileContentInfoResource>>();

            CreateMap<Result<License>, ResultResource<LicenseResource>>();

            CreateMap<Result<List>, ResultResource<ListResource>>();

            CreateMap<Result<ListValue>, ResultResource<ListValueResource>>();

            CreateMap<Result<Log>, ResultResource<LogResource>>();

            CreateMap<Result<Offering>, ResultResource<OfferingResource>>();

            // Offering results can become plain, details or folder resources, and the caller's
            // destination type chooses which; the details form needs the StayOnRequest context
            // item.
            CreateMap<Result<Offering>, ResultResource<OfferingDetailsResource>>();

            CreateMap<Result<Offering>, ResultResource<FolderResource>>();

            CreateMap<Result<OfferingIntegrationTrigger>, ResultResource<OfferingIntegrationTriggerResource>>();

            // Maps one resource to another rather than a model, re-shaping an already mapped
            // offering trigger result into the folder form by using the resource-to-resource map
            // further down.
            CreateMap<ResultResource<OfferingIntegrationTriggerResource>, ResultResource<FolderIntegrationTriggerResource>>();

            CreateMap<Result<OfferingMarkdown>, ResultResource<OfferingMarkdownResource>>();

            CreateMap<Result<Query>, ResultResource<DbQueryResource>>();

            CreateMap<Result<QueryParameter>, ResultResource<QueryParameterResource>>();

            CreateMap<Result<QueryOutput>, ResultResource<QueryOutputResource>>();

            CreateMap<Result<Request>, ResultResource<RequestResource>>();

            // Both Request result maps need the CanSetRejectReason and CurrencySymbol context
            // items, because their element maps read those keys.
            CreateMap<Result<Request>, ResultResource<RequestDetailsResource>>();

            CreateMap<Result<RequestAttachment>, ResultResource<RequestAttachmentResource>>();

            CreateMap<Result<RequestHistory>, ResultResource<RequestHistoryResource>>();

            CreateMap<Result<RequestStateStats>, ResultResource<RequestStateStatsResource>>();

            CreateMap<Result<RequestTotalStats>, ResultResource<RequestTotalStatsResource>>();

            CreateMap<Result<RootIntegrationTrigger>, ResultResource<RootIntegrationTriggerResource>>();

            CreateMap<Result<Service>, ResultResource<ServiceResource>>();

            CreateMap<Result<ServiceIntegrationTrigger>, ResultResource<ServiceIntegrationTriggerResource>>();

            CreateMap<Result<WebhookIntegration>, ResultResource<WebhookIntegrationResource>>();

            CreateMap<Result<WebhookIntegrationHeader>, ResultResource<WebhookIntegrationHeaderResource>>();

            CreateMap<Result<WikiItem>, ResultResource<WikiItemResource>>();

            CreateMap<Result<WikiItem>, ResultResource<WikiItemDetailsResource>>();

            // Query Results
            CreateMap<CustomQueryResult<CustomQueryColumn>, CustomQueryResultResource<CustomQueryColumnResource>>();

            CreateMap<FileContentQueryResult, FileContentQueryResultResource>();

            CreateMap<OfferingIntegrationTriggerQueryResult, OfferingIntegrationTriggerQueryResultResource>();

            // The same trigger query result feeds both the offering and the folder resource; the
            // folder form gets its FolderId from OfferingId through the folder element map.
            CreateMap<OfferingIntegrationTriggerQueryResult, FolderIntegrationTriggerQueryResultResource>();

            CreateMap<OfferingPermissionsResult, OfferingPermissionsResultResource>();

            // Offset-paged stored procedure results map their items through the StoredProcedure
            // map.
            CreateMap<OffsetQueryResult<StoredProcedure>, OffsetQueryResultResource<DbStoredProcedureResource>>();

            CreateMap<RequestAttachmentQueryResult, RequestAttachmentQueryResultResource>();

            CreateMap<RequestStateStatsQueryResult, RequestStateStatsQueryResultResource>();

            CreateMap<RequestUserStatsQueryResult, RequestUserStatsQueryResultResource>();

            CreateMap<RootIntegrationTriggerQueryResult, RootIntegrationTriggerQueryResultResource>();

            CreateMap<SearchResult, SearchResultResource>();

            CreateMap<ServiceIntegrationTriggerQueryResult, ServiceIntegrationTriggerQueryResultResource>();

            CreateMap<WikiItemPermissionsResult, WikiItemPermissionsResultResource>();

            // Query Results
            CreateMap<QueryResult<DatabaseConnection>, QueryResultResource<DbConnectionResource>>();

            CreateMap<QueryResult<Feedback>, QueryResultResource<FeedbackResource>>();

            CreateMap<QueryResult<Field>, QueryResultResource<FieldResource>>();

            CreateMap<QueryResult<FieldParameter>, QueryResultResource<QueryFieldParameterResource>>();

            CreateMap<QueryResult<List>, QueryResultResource<ListResource>>();

            CreateMap<QueryResult<ListValue>, QueryResultResource<ListValueResource>>();

            CreateMap<QueryResult<Log>, QueryResultResource<LogResource>>();

            CreateMap<QueryResult<Offering>, QueryResultResource<OfferingResource>>();

            // One Offering query result can become a list of offerings, a mixed offering-or-folder
            // list, or folders; all three element maps set FolderId from ItemParentId.
            CreateMap<QueryResult<Offering>, QueryResultResource<OfferingOrFolderResource>>();

            CreateMap<QueryResult<Offering>, QueryResultResource<FolderResource>>();

            CreateMap<QueryResult<Query>, QueryResultResource<DbQueryResource>>();

            CreateMap<QueryResult<QueryParameter>, QueryResultResource<QueryParameterResource>>();

            CreateMap<QueryResult<QueryOutput>, QueryResultResource<QueryOutputResource>>();

            // Mapping a Request query result to RequestResource runs the approval and cost
            // resolvers and reads the context items for every request; the report form needs no
            // context items.
            CreateMap<QueryResult<Request>, QueryResultResource<RequestResource>>();

            CreateMap<QueryResult<Request>, QueryResultResource<RequestReportResource>>();

            CreateMap<QueryResult<RequestCountPerOffering>, QueryResultResource<RequestCountPerOfferingResource>>();

            CreateMap<QueryResult<RequestCostSavedPerOffering>, QueryResultResource<RequestCostSavedPerOfferingResource>>();

            CreateMap<QueryResult<RequestTimeSavedPerOffering>, QueryResultResource<RequestTimeSavedPerOfferingResource>>();

            CreateMap<QueryResult<RequestCountPerService>, QueryResultResource<RequestCountPerServiceResource>>();

            CreateMap<QueryResult<RequestCostSavedPerService>, QueryResultResource<RequestCostSavedPerServiceResource>>();

            CreateMap<QueryResult<RequestTimeSavedPerService>, QueryResultResource<RequestTimeSavedPerServiceResource>>();

            CreateMap<QueryResult<RequestHistory>, QueryResultResource<RequestHistoryResource>>();

            CreateMap<QueryResult<Service>, QueryResultResource<ServiceResource>>();

            // User groups use the OData-specific result wrapper instead of QueryResult.
            CreateMap<OdataQueryResult<UserGroup>, OdataQueryResultResource<UserGroupResource>>();

            CreateMap<QueryResult<WebhookIntegration>, QueryResultResource<WebhookIntegrationResource>>();

            CreateMap<QueryResult<WebhookIntegrationHeader>, QueryResultResource<WebhookIntegrationHeaderResource>>();

            CreateMap<QueryResult<WikiItem>, QueryResultResource<WikiItemResource>>();

            // Non-result types
            CreateMap<ConfigSettings, ConfigSettingsResource>();

            CreateMap<CustomQueryColumn, CustomQueryColumnResource>();

            // InUse comes from ConnectionInUseResolver, which AutoMapper creates and calls for
            // each connection mapped, directly or inside a wrapper.
            CreateMap<DatabaseConnection, DbConnectionResource>()
                .ForMember(dest => dest.InUse, opt => opt.MapFrom<ConnectionInUseResolver>());

            CreateMap<Export, ExportResource>();

            CreateMap<Favorite, FavoriteResource>();

            CreateMap<Field, FieldResource>();

            CreateMap<FileContent, FileContentResource>();

            // The second FileContent map serves the info-only resource chosen by the caller's
            // destination type.
            CreateMap<FileContent, FileContentInfoResource>();

            CreateMap<FieldParameter, FieldParameterResource>();

            // FieldParameter maps to two resources; the query-flavoured one is what the Result and
            // QueryResult wrappers above use.
            CreateMap<FieldParameter, QueryFieldParameterResource>();

            CreateMap<Feedback, FeedbackResource>();

            // InUse for lists comes from ListInUseResolver instead of a source member.
            CreateMap<List, ListResource>()
                .ForMember(dest => dest.InUse, opt => opt.MapFrom<ListInUseResolver>());

            CreateMap<ListValue, ListValueResource>();

            CreateMap<Log, LogResource>();

            // The folder id is the offering's ItemParentId, since folders and offerings share one
            // Offering model; an offering whose ItemParentId is 7 maps to FolderId 7.
            CreateMap<Offering, FolderResource>()
                .ForMember(dest => dest.FolderId, opt => opt.MapFrom(src => src.ItemParentId));

            // Besides FolderId, CostSaved is computed by OfferingCostSavedResolver for each
            // offering.
            CreateMap<Offering, OfferingResource>()
                .ForMember(dest => dest.FolderId, opt => opt.MapFrom(src => src.ItemParentId))
                .ForMember(dest => dest.CostSaved, opt => opt.MapFrom<OfferingCostSavedResolver>());

            CreateMap<Offering, OfferingOrFolderResource>()
                .ForMember(dest => dest.FolderId, opt => opt.MapFrom(src => src.ItemParentId))
                .ForMember(dest => dest.CostSaved, opt => opt.MapFrom<OfferingCostSavedResolver>());

            // StayOnRequest is taken from the context's Items under "StayOnRequest", so the caller
            // must pass that key when mapping; without it the lookup fails rather than defaulting.
            // HasMarkdown and CostSaved come from resolvers.
            CreateMap<Offering, OfferingDetailsResource>()
                .ForMember(dest => dest.HasMarkdown, opt => opt.MapFrom<OfferingHasMarkdownResolver>())
                .ForMember(dest => dest.FolderId, opt => opt.MapFrom(src => src.ItemParentId))
                .ForMember(dest => dest.StayOnRequest, opt => opt.MapFrom((_, _, _, ctx) => ctx.Items["StayOnRequest"]))
                .ForMember(dest => dest.CostSaved, opt => opt.MapFrom<OfferingCostSavedResolver>());

            CreateMap<OfferingIntegrationTrigger, OfferingIntegrationTriggerResource>();

            // Offering triggers also serve folders; the trigger's OfferingId becomes FolderId.
            CreateMap<OfferingIntegrationTrigger, FolderIntegrationTriggerResource>()
                .ForMember(dest => dest.FolderId, opt => opt.MapFrom(src => src.OfferingId));

            // Resource-to-resource map used by the ResultResource conversion above; it copies
            // OfferingId into FolderId the same way.
            CreateMap<OfferingIntegrationTriggerResource, FolderIntegrationTriggerResource>()
                .ForMember(dest => dest.FolderId, opt => opt.MapFrom(src => src.OfferingId));

            CreateMap<OfferingLink, OfferingLinkResource>();

            CreateMap<OfferingMarkdown, OfferingMarkdownResource>();

            // Fully qualified so it binds to the Common model's OfferingPermission and not another
            // type of that name visible through the using directives.
            CreateMap<Evmeto.AutomationPortal.Common.Domain.Model.OfferingPermission, PermissionResource>();

            CreateMap<OfferingPermissions, OfferingPermissionsResource>();

            CreateMap<PermissionGroup, PermissionGroupResource>();

            // The license resource is filled from PortalLicense.
            CreateMap<PortalLicense, LicenseResource>();

            // InUse for queries is computed by QueryInUseResolver.
            CreateMap<Query, DbQueryResource>()
                .ForMember(dest => dest.InUse, opt => opt.MapFrom<QueryInUseResolver>());

            CreateMap<QueryOutput, QueryOutputResource>();

            CreateMap<QueryParameter, QueryParameterResource>();

            CreateMap<QueryLink, QueryLinkResource>();

            CreateMap<Request, RequestReportResource>();

            // CanSetRejectReason and CurrencySymbol are read from the context's Items, so every
            // call mapping a Request here, including inside query results, must supply both keys.
            // CanApprove and CostSaved come from resolvers, and RequiresApproval is copied from
            // the request's Offering rather than from the Request itself.
            CreateMap<Request, RequestResource>()
                .ForMember(dest => dest.CanApprove, opt => opt.MapFrom<CanApproveRequestResolver>())
                .ForMember(dest => dest.CanSetRejectReason, opt => opt.MapFrom((_, _, _, ctx) => ctx.Items["CanSetRejectReason"]))
                .ForMember(dest => dest.CurrencySymbol, opt => opt.MapFrom((_, _, _, ctx) => ctx.Items["CurrencySymbol"]))
                .ForMember(dest => dest.CostSaved, opt => opt.MapFrom<RequestCostSavedResolver>())
                .ForMember(dest => dest.RequiresApproval, opt => opt.MapFrom(src => src.Offering.RequiresApproval));

            // Same rules as the list resource, plus Data is ignored, so AutoMapper leaves it at
            // whatever the destination already holds (its default on a new object), and
            // configuration validation does not report it as unmapped.
            CreateMap<Request, RequestDetailsResource>()
                .ForMember(dest => dest.CanApprove, opt => opt.MapFrom<CanApproveRequestResolver>())
                .ForMember(dest => dest.CanSetRejectReason, opt => opt.MapFrom((_, _, _, ctx) => ctx.Items["CanSetRejectReason"]))
                .ForMember(dest => dest.CurrencySymbol, opt => opt.MapFrom((_, _, _, ctx) => ctx.Items["CurrencySymbol"]))
                .ForMember(dest => dest.CostSaved, opt => opt.MapFrom<RequestCostSavedResolver>())
                .ForMember(dest => dest.Data, opt => opt.Ignore())
                .ForMember(dest => dest.RequiresApproval, opt => opt.MapFrom(src => src.Offering.RequiresApproval));

            CreateMap<Request, RequestReportResource>();

            CreateMap<RequestAttachment, RequestAttachmentResource>();

            // RequestAttachment maps to a full resource and an info resource; the destination type
            // chooses which.
            CreateMap<RequestAttachment, RequestAttachmentInfoResource>();

            // Per-offering and per-service count, cost-saved and time-saved statistics copy
            // members by name and serve the matching QueryResult maps above.
            CreateMap<RequestCountPerOffering, RequestCountPerOfferingResource>();

            CreateMap<RequestCostSavedPerOffering, RequestCostSavedPerOfferingResource>();

            CreateMap<RequestTimeSavedPerOffering, RequestTimeSavedPerOfferingResource>();

            CreateMap<RequestCountPerService, RequestCountPerServiceResource>();

            CreateMap<RequestCostSavedPerService, RequestCostSavedPerServiceResource>();

            CreateMap<RequestTimeSavedPerService, RequestTimeSavedPerServiceResource>();

            CreateMap<RequestHistory, RequestHistoryResource>();

            // The stats maps back the RequestStateStats, RequestUserStats and RequestTotalStats
            // results.
            CreateMap<RequestStateStats, RequestStateStatsResource>();

            CreateMap<RequestUserStats, RequestUserStatsResource>();

            CreateMap<RequestTotalStats, RequestTotalStatsResource>();

            CreateMap<RootIntegrationTrigger, RootIntegrationTriggerResource>();

            CreateMap<RootLink, RootLinkResource>();

            // SearchItem is the element map used when SearchResult is mapped.
            CreateMap<SearchItem, SearchItemResource>();

            CreateMap<Service, ServiceResource>();

            CreateMap<ServiceIntegrationTrigger, ServiceIntegrationTriggerResource>();

            CreateMap<ServiceLink, ServiceLinkResource>();

            // Used by the offset-paged stored procedure result map.
            CreateMap<StoredProcedure, DbStoredProcedureResource>();

            // Element map for the OData user group result.
            CreateMap<UserGroup, UserGroupResource>();

            // InUse for webhook integrations comes from WebhookInUseResolver.
            CreateMap<WebhookIntegration, WebhookIntegrationResource>()
                .ForMember(dest => dest.InUse, opt => opt.MapFrom<WebhookInUseResolver>());

            CreateMap<WebhookIntegrationHeader, WebhookIntegrationHeaderResource>();

            // Wiki items keep their parent in ItemParentId, which both wiki resources expose as
            // FolderId.
            CreateMap<WikiItem, WikiItemResource>()
                .ForMember(dest => dest.FolderId, opt => opt.MapFrom(src => src.ItemParentId));

            CreateMap<WikiItem, WikiItemDetailsResource>()
                .ForMember(dest => dest.FolderId, opt => opt.MapFrom(src => src.ItemParentId));

            // Element map for WikiItemPermissionsResult.
            CreateMap<WikiItemPermissions, WikiItemPermissionsResource>();
        }
    }
}
