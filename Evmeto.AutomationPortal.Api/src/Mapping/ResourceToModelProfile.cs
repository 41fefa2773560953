/*
 * Registers AutoMapper maps that turn incoming API resources into query objects, domain models and
 * import objects, in three groups: queries and filters, new and update commands, and nested root
 * and import types. Query and filter maps mostly copy members by name. Command, root and import
 * maps also pass strings through Trim, either for every string member or for a named few.
 * Folder-facing resources are served by offering, trigger or wiki types: FolderId is copied into
 * ItemParentId or OfferingId, and sort text naming FolderId is rewritten by ReplaceFolderId. The
 * constructor only records configuration, and the MapFrom and transform lambdas run later, once
 * for each mapping call.
 */
using System;
using AutoMapper;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Mapping
{
    using ImportExport = Evmeto.AutomationPortal.Api.Domain.ImportExport;
    /// <summary>
    /// Translates incoming API resources into query, model and import types. Members that are not
    /// configured explicitly map by matching name.
    /// </summary>
    public class ResourceToModelProfile : Profile
    {
        /// <summary>
        /// Each CreateMap call registers one source and destination pair. The lambdas passed to
        /// MapFrom and AddTransform are stored here and are not run until an object of that source
        /// type is mapped to that destination type.
        /// </summary>
        public ResourceToModelProfile()
        {
            // Queries
            CreateMap<CustomQueryResource, CustomQuery>();
            // The destination is the shared domain model column type rather than a query type, so
            // a column resource becomes a model object directly.
            CreateMap<CustomQueryColumnResource, Common.Domain.Model.CustomQueryColumn>();
            CreateMap<CustomQueryParameterResource, CustomQueryParameter>();
            // These query and filter pairs match members by name only. If a member is renamed on
            // one side, it stops being copied and nothing here reports it, unless the
            // configuration is validated somewhere.
            CreateMap<DbConnectionQueryResource, DbConnectionQuery>();
            CreateMap<DbConnectionFilterResource, DbConnectionFilter>();
            CreateMap<DbQueryQueryResource, DbQueryQuery>();
            CreateMap<DbQueryFilterResource, DbQueryFilter>();
            CreateMap<DbStoredProcedureQueryResource, DbStoredProcedureQuery>();
            CreateMap<FeedbackQueryResource, FeedbackQuery>();
            CreateMap<FeedbackFilterResource, FeedbackFilter>();
            CreateMap<FieldQueryResource, FieldQuery>();
            CreateMap<FieldFilterResource, FieldFilter>();
            CreateMap<FileContentQueryResource, FileContentQuery>();
            CreateMap<FileContentFilterResource, FileContentFilter>();
            // A folder query is served as an offering query. Only Sort is rewritten; the other
            // members map by name and are not trimmed.
            CreateMap<FolderQueryResource, OfferingQuery>()
                .ForMember(dest => dest.Sort, opt => opt.MapFrom(src => ReplaceFolderId(src.Sort, "ItemParentId")));
            // A folder filter is served as an offering filter, with FolderId carried into
            // ItemParentId.
            CreateMap<FolderFilterResource, OfferingFilter>()
                .ForMember(dest => dest.ItemParentId, opt => opt.MapFrom(src => src.FolderId));
            // Folder trigger sorts are rewritten to OfferingId rather than ItemParentId, because
            // the trigger models key on the offering.
            CreateMap<FolderIntegrationTriggerQueryResource, OfferingIntegrationTriggerQuery>()
                .ForMember(dest => dest.Sort, opt => opt.MapFrom(src => ReplaceFolderId(src.Sort, "OfferingId")));
            // Pairs with the sort rewrite above. A folder trigger filter with FolderId 12 yields
            // an offering trigger filter with OfferingId 12.
            CreateMap<FolderIntegrationTriggerFilterResource, OfferingIntegrationTriggerFilter>()
                .ForMember(dest => dest.OfferingId, opt => opt.MapFrom(src => src.FolderId));
            CreateMap<ListQueryResource, ListQuery>();
            CreateMap<ListFilterResource, ListFilter>();
            CreateMap<ListValueQueryResource, ListValueQuery>();
            CreateMap<ListValueFilterResource, ListValueFilter>();
            CreateMap<LogQueryResource, LogQuery>();
            CreateMap<LogFilterResource, LogFilter>();
            // Unlike the folder trigger query above, no Sort rewrite is set here, so a sort text
            // containing FolderId reaches OfferingIntegrationTriggerQuery unchanged.
            CreateMap<OfferingIntegrationTriggerQueryResource, OfferingIntegrationTriggerQuery>();
            CreateMap<OfferingIntegrationTriggerFilterResource, OfferingIntegrationTriggerFilter>();
            // Offering queries get the same rewrite as folder queries. A client sort of "FolderId
            // asc" arrives as "ItemParentId asc".
            CreateMap<OfferingQueryResource, OfferingQuery>()
                .ForMember(dest => dest.Sort, opt => opt.MapFrom(src => ReplaceFolderId(src.Sort, "ItemParentId")));
            // The offering filter is fed from FolderId too, so FolderId 7 in the resource becomes
            // ItemParentId 7 in the filter.
            CreateMap<OfferingFilterResource, OfferingFilter>()
                .ForMember(dest => dest.ItemParentId, opt => opt.MapFrom(src => src.FolderId));
            CreateMap<OfferingServiceFilterResource, OfferingServiceFilter>();
            // Mixed offering and folder listings share the offering query. A sort on FolderId is
            // rewritten the same way as in the folder and offering maps.
            CreateMap<OfferingOrFolderQueryResource, OfferingQuery>()
                .ForMember(dest => dest.Sort, opt => opt.MapFrom(src => ReplaceFolderId(src.Sort, "ItemParentId")));
            // Same FolderId to ItemParentId copy as the folder and offering filters, so all three
            // filter resources narrow the same OfferingFilter field.
            CreateMap<OfferingOrFolderFilterResource, OfferingFilter>()
                .ForMember(dest => dest.ItemParentId, opt => opt.MapFrom(src => src.FolderId));
            // The request and statistics pairs below have no custom member rules and copy by
            // matching name.
            CreateMap<RequestHistoryQueryResource, RequestHistoryQuery>();
            CreateMap<RequestHistoryFilterResource, RequestHistoryFilter>();
            CreateMap<RequestQueryResource, RequestQuery>();
            CreateMap<RequestFilterResource, RequestFilter>();
            CreateMap<RequestAttachmentQueryResource, RequestAttachmentQuery>();
            CreateMap<RequestAttachmentFilterResource, RequestAttachmentFilter>();
            CreateMap<RequestOfferingStatsQueryResource, RequestOfferingStatsQuery>();
            CreateMap<RequestOfferingStatsFilterResource, RequestOfferingStatsFilter>();
            CreateMap<RequestServiceStatsQueryResource, RequestServiceStatsQuery>();
            CreateMap<RequestServiceStatsFilterResource, RequestServiceStatsFilter>();
            CreateMap<RequestStateStatsQueryResource, RequestStateStatsQuery>();
            CreateMap<RequestStateStatsFilterResource, RequestStateStatsFilter>();
            CreateMap<RequestUserStatsQueryResource, RequestUserStatsQuery>();
            CreateMap<RequestUserStatsFilterResource, RequestUserStatsFilter>();
            CreateMap<RequestTotalStatsQueryResource, RequestTotalStatsQuery>();
            // Only the type names differ in pattern here. The members still map by name, so the
            // filter's members must keep the resource's names.
            CreateMap<RequestTotalStatsFilterResource, RequestTotalsFilter>();
            CreateMap<RootIntegrationTriggerQueryResource, RootIntegrationTriggerQuery>();
            CreateMap<RootIntegrationTriggerFilterResource, RootIntegrationTriggerFilter>();
            CreateMap<SearchQueryResource, SearchQuery>();
            CreateMap<ServiceQueryResource, ServiceQuery>();
            CreateMap<ServiceFilterResource, ServiceFilter>();
            CreateMap<ServiceIntegrationTriggerQueryResource, ServiceIntegrationTriggerQuery>();
            CreateMap<ServiceIntegrationTriggerFilterResource, ServiceIntegrationTriggerFilter>();
            CreateMap<WebhookIntegrationQueryResource, WebhookIntegrationQuery>();
            CreateMap<WebhookIntegrationFilterResource, WebhookIntegrationFilter>();
            // Wiki items use the same parent field as offerings, so their sorts are rewritten to
            // ItemParentId too.
            CreateMap<WikiItemQueryResource, WikiItemQuery>()
                .ForMember(dest => dest.Sort, opt => opt.MapFrom(src => ReplaceFolderId(src.Sort, "ItemParentId")));
            // Wiki filters narrow by parent through ItemParentId, taking the value from the
            // resource's FolderId as in the offering filters.
            CreateMap<WikiItemFilterResource, WikiItemFilter>()
                .ForMember(dest => dest.ItemParentId, opt => opt.MapFrom(src => src.FolderId));

            // Commands
            CreateMap<NewDbConnectionResource, Common.Domain.Model.DatabaseConnection>()
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => Trim(src.Name)))
                .ForMember(dest => dest.Description, opt => opt.MapFrom(src => Trim(src.Description)))
                .ForMember(dest => dest.DataSource, opt => opt.MapFrom(src => Trim(src.DataSource)))
                .ForMember(dest => dest.InitialCatalog, opt => opt.MapFrom(src => Trim(src.InitialCatalog)))
                .ForMember(dest => dest.UserId, opt => opt.MapFrom(src => Trim(src.UserId)));
            // Applies Trim to the string values this map writes. The same pattern is used for the
            // remaining command maps.
            CreateMap<NewFavoriteResource, Common.Domain.Model.Favorite>()
                .AddTransform<string>(s => Trim(s));
            // As with favorites, every string member this map writes is trimmed, so " Great " is
            // stored as "Great".
            CreateMap<NewFeedbackResource, Common.Domain.Model.Feedback>()
                .AddTransform<string>(s => Trim(s));
            // Only these four members are trimmed; other string members of the field are copied as
            // sent. A Name of " Priority " becomes "Priority".
            CreateMap<NewFieldResource, Common.Domain.Model.Field>()
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => Trim(src.Name)))
                .ForMember(dest => dest.HelpText, opt => opt.MapFrom(src => Trim(src.HelpText)))
                .ForMember(dest => dest.DefaultValue, opt => opt.MapFrom(src => Trim(src.DefaultValue)))
                .ForMember(dest => dest.Value, opt => opt.MapFrom(src => Trim(src.Value)));
            // A folder is stored as an Offering model. No FolderId rename is configured on this
            // map.
            CreateMap<NewFolderResource, Common.Domain.Model.Offering>()
                .AddTransform<string>(s => Trim(s));
            // This maps one resource type to another resource type, not to a model. It has no Trim
            // transform, so its strings are trimmed only if the result then goes through the
            // NewOfferingIntegrationTriggerResource map below.
            CreateMap<NewFolderIntegrationTriggerResource, NewOfferingIntegrationTriggerResource>()
                .ForMember(dest => dest.OfferingId, opt => opt.MapFrom(src => src.FolderId));
            // List and list value commands trim every string member they write.
            CreateMap<NewListResource, Common.Domain.Model.List>()
                .AddTransform<string>(s => Trim(s));
            CreateMap<NewListValueResource, Common.Domain.Model.ListValue>()
                .AddTransform<string>(s => Trim(s));
            // The parent folder of a new offering is stored in ItemParentId. String members
            // written by this map go through Trim.
            CreateMap<NewOfferingResource, Common.Domain.Model.Offering>()
                .ForMember(dest => dest.ItemParentId, opt => opt.MapFrom(src => src.FolderId))
                .AddTransform<string>(s => Trim(s));
            // This is the map that the folder trigger resource above can be forwarded into. Its
            // transform trims the trigger's strings.
            CreateMap<NewOfferingIntegrationTriggerResource, Common.Domain.Model.OfferingIntegrationTrigger>()
                .AddTransform<string>(s => Trim(s));
            // On creation only Title is trimmed. The update map for markdown further down trims
            // every string member instead.
            CreateMap<NewOfferingMarkdownResource, Common.Domain.Model.OfferingMarkdown>()
                .ForMember(dest => dest.Title, opt => opt.MapFrom(src => Trim(src.Title)));
            // The remaining new-item maps trim every string member with the shared transform.
            CreateMap<NewDbQueryResource, Common.Domain.Model.Query>()
                .AddTransform<string>(s => Trim(s));
            CreateMap<NewRequestResource, Common.Domain.Model.Request>()
                .AddTransform<string>(s => Trim(s));
            CreateMap<NewRequestHistoryResource, Common.Domain.Model.RequestHistory>()
                .AddTransform<string>(s => Trim(s));
            CreateMap<NewRootIntegrationTriggerResource, Common.Domain.Model.RootIntegrationTrigger>()
                .AddTransform<string>(s => Trim(s));
            CreateMap<NewServiceResource, Common.Domain.Model.Service>()
                .AddTransform<string>(s => Trim(s));
            CreateMap<NewServiceIntegrationTriggerResource, Common.Domain.Model.ServiceIntegrationTrigger>()
                .AddTransform<string>(s => Trim(s));
            CreateMap<NewWebhookIntegrationResource, Common.Domain.Model.WebhookIntegration>()
                .AddTransform<string>(s => Trim(s));
            // This is one of three maps into WebhookIntegrationHeader. The other two take the root
            // header resources further down, and all three trim strings.
            CreateMap<NewWebhookIntegrationHeaderResource, Common.Domain.Model.WebhookIntegrationHeader>()
                .AddTransform<string>(s => Trim(s));
            // Only the three named text members are trimmed. ItemParentId is copied from FolderId
            // as sent.
            CreateMap<NewWikiItemResource, Common.Domain.Model.WikiItem>()
                .ForMember(dest => dest.AdSecurityGroup, opt => opt.MapFrom(src => Trim(src.AdSecurityGroup)))
                .ForMember(dest => dest.Description, opt => opt.MapFrom(src => Trim(src.Description)))
                .ForMember(dest => dest.ItemParentId, opt => opt.MapFrom(src => src.FolderId))
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => Trim(src.Name)));
            // Updating a connection trims every string member, whereas creating one trims only the
            // five members named in the new-connection map.
            CreateMap<UpdateDbConnectionResource, Common.Domain.Model.DatabaseConnection>()
                .AddTransform<string>(s => Trim(s));
            CreateMap<UpdateDbQueryResource, Common.Domain.Model.Query>()
                .AddTransform<string>(s => Trim(s));
            CreateMap<UpdateConfigSettingsResource, Common.Domain.Model.ConfigSettings>()
                .AddTransform<string>(s => Trim(s));
            // The update map trims the same four members as the new-field map, so a field keeps
            // the same trimming on create and on edit.
            CreateMap<UpdateFieldResource, Common.Domain.Model.Field>()
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => Trim(src.Name)))
                .ForMember(dest => dest.HelpText, opt => opt.MapFrom(src => Trim(src.HelpText)))
                .ForMember(dest => dest.DefaultValue, opt => opt.MapFrom(src => Trim(src.DefaultValue)))
                .ForMember(dest => dest.Value, opt => opt.MapFrom(src => Trim(src.Value)));
            // File content updates trim every string member written to the model.
            CreateMap<UpdateFileContentResource, Common.Domain.Model.FileContent>()
                .AddTransform<string>(s => Trim(s));
            // Like the new-folder map, this has no FolderId rule. Only members whose names match
            // Offering members are filled.
            CreateMap<UpdateFolderResource, Common.Domain.Model.Offering>()
                .AddTransform<string>(s => Trim(s));
            // The update counterpart of the new folder trigger forwarding map: FolderId becomes
            // OfferingId and no strings are trimmed here.
            CreateMap<UpdateFolderIntegrationTriggerResource, UpdateOfferingIntegrationTriggerResource>()
                .ForMember(dest => dest.OfferingId, opt => opt.MapFrom(src => src.FolderId));
            CreateMap<UpdateListResource, Common.Domain.Model.List>()
                .AddTransform<string>(s => Trim(s));
            CreateMap<UpdateListValueResource, Common.Domain.Model.ListValue>()
                .AddTransform<string>(s => Trim(s));
            // As for new offerings, FolderId becomes ItemParentId on update.
            CreateMap<UpdateOfferingResource, Common.Domain.Model.Offering>()
                .ForMember(dest => dest.ItemParentId, opt => opt.MapFrom(src => src.FolderId))
                .AddTransform<string>(s => Trim(s));
            // The update maps below trim every string member through the shared transform.
            CreateMap<UpdateOfferingIntegrationTriggerResource, Common.Domain.Model.OfferingIntegrationTrigger>()
                .AddTransform<string>(s => Trim(s));
            // Unlike the new-markdown map, every string member is trimmed here, not only Title.
            CreateMap<UpdateOfferingMarkdownResource, Common.Domain.Model.OfferingMarkdown>()
                .AddTransform<string>(s => Trim(s));
            CreateMap<UpdateRequestResource, Common.Domain.Model.Request>()
                .AddTransform<string>(s => Trim(s));
            CreateMap<UpdateRootIntegrationTriggerResource, Common.Domain.Model.RootIntegrationTrigger>()
                .AddTransform<string>(s => Trim(s));
            CreateMap<UpdateServiceResource, Common.Domain.Model.Service>()
                .AddTransform<string>(s => Trim(s));
            CreateMap<UpdateServiceIntegrationTriggerResource, Common.Domain.Model.ServiceIntegrationTrigger>()
                .AddTransform<string>(s => Trim(s));
            CreateMap<UpdateWebhookIntegrationResource, Common.Domain.Model.WebhookIntegration>()
                .AddTransform<string>(s => Trim(s));
            // Update trims every string member, while the new-wiki map trims only three named
            // members. ItemParentId still comes from FolderId.
            CreateMap<UpdateWikiItemResource, Common.Domain.Model.WikiItem>()
                .ForMember(dest => dest.ItemParentId, opt => opt.MapFrom(src => src.FolderId))
                .AddTransform<string>(s => Trim(s));

            // Root
            CreateMap<ListValueResource, Common.Domain.Model.ListValue>().AddTransform<string>(s => Trim(s));
            // These root maps cover element types that can appear inside other resources.
            // Registering them lets nested members of these types be mapped, with their strings
            // trimmed as well.
            CreateMap<PermissionResource, Common.Domain.Model.OfferingPermission>().AddTransform<string>(s => Trim(s));
            CreateMap<OfferingPermissionsResource, Common.Domain.Model.OfferingPermissions>().AddTransform<string>(s => Trim(s));
            CreateMap<PermissionGroupResource, Common.Domain.Model.PermissionGroup>().AddTransform<string>(s => Trim(s));
            CreateMap<QueryOutputResource, Common.Domain.Model.QueryOutput>().AddTransform<string>(s => Trim(s));
            CreateMap<QueryParameterResource, Common.Domain.Model.QueryParameter>().AddTransform<string>(s => Trim(s));
            CreateMap<QueryFieldParameterResource, Common.Domain.Model.FieldParameter>().AddTransform<string>(s => Trim(s));
            CreateMap<WebhookIntegrationHeaderResource, Common.Domain.Model.WebhookIntegrationHeader>().AddTransform<string>(s => Trim(s));
            // A second header resource type maps to the same model as
            // WebhookIntegrationHeaderResource, so either shape produces the same trimmed header
            // model.
            CreateMap<NewOrUpdateWebhookIntegrationHeaderResource, Common.Domain.Model.WebhookIntegrationHeader>().AddTransform<string>(s => Trim(s));
            CreateMap<WikiItemPermissionsResource, Common.Domain.Model.WikiItemPermissions>().AddTransform<string>(s => Trim(s));

            // Import/Export
            CreateMap<ServiceImportResource, ImportExport.ServiceImport>().AddTransform<string>(s => Trim(s));
            CreateMap<OfferingImportResource, ImportExport.OfferingImport>().AddTransform<string>(s => Trim(s));
            CreateMap<FieldImportResource, ImportExport.FieldImport>().AddTransform<string>(s => Trim(s));
            CreateMap<DbConnectionImportResource, ImportExport.DbConnectionImport>().AddTransform<string>(s => Trim(s));
            CreateMap<DbQueryImportResource, ImportExport.DbQueryImport>().AddTransform<string>(s => Trim(s));
            CreateMap<ListImportResource, ImportExport.ListImport>().AddTransform<string>(s => Trim(s));
            CreateMap<WikiItemImportResource, ImportExport.WikiItemImport>().AddTransform<string>(s => Trim(s));
            CreateMap<WebhookIntegrationImportResource, ImportExport.WebhookIntegrationImport>().AddTransform<string>(s => Trim(s));
            CreateMap<RootIntegrationTriggerImportResource, ImportExport.RootIntegrationTriggerImport>().AddTransform<string>(s => Trim(s));
            CreateMap<ServiceIntegrationTriggerImportResource, ImportExport.ServiceIntegrationTriggerImport>().AddTransform<string>(s => Trim(s));
            CreateMap<OfferingIntegrationTriggerImportResource, ImportExport.OfferingIntegrationTriggerImport>().AddTransform<string>(s => Trim(s));
            // Folder triggers keep their own import type here and are not redirected to the
            // offering trigger import, unlike the folder query and command maps.
            CreateMap<FolderIntegrationTriggerImportResource, ImportExport.FolderIntegrationTriggerImport>().AddTransform<string>(s => Trim(s));
        }

        /// <summary>
        /// Renames every occurrence of "FolderId" in a sort expression, ignoring case, so that a
        /// client sorting on a folder field sorts on the matching model field. For example,
        /// "folderId desc" becomes "ItemParentId desc". Matching is by substring, so "FolderIdName"
        /// becomes "ItemParentIdName". Calling this directly with a null str throws.
        /// </summary>
        public static string ReplaceFolderId(string str, string replacement)
        {
            // Uses the string.Replace overload that takes a StringComparison. The search ignores
            // case, but the replacement is inserted exactly as given: "name,FOLDERID desc" with
            // "OfferingId" gives "name,OfferingId desc". Text with no match comes back with the
            // same content.
            return str.Replace("FolderId", replacement, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Null and empty strings are returned as they are. Any other string loses its leading and
        /// trailing whitespace, so "  a  " becomes "a" and a whitespace-only value becomes "".
        /// </summary>
        private static string Trim(string s)
        {
            // The IsNullOrEmpty guard means a null member stays null instead of throwing when the
            // shared transform reaches it. Trim removes all leading and trailing whitespace,
            // including tabs and newlines, so "\t x\n" becomes "x".
            return !String.IsNullOrEmpty(s) ? s.Trim() : s;
        }
    }
}
