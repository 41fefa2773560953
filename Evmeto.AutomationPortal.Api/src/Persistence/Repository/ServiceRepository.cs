/*
 * Reads, stages and exports or imports service records held in the application's EF Core context.
 * Listing goes through BuildServicesQuery, which applies the soft-delete, active, id, filter, sort
 * and limit rules. The query then goes through keyset pagination, whose key columns come from the
 * same sort dictionary plus an Id tiebreaker. Single lookups and the Add, Update, Remove and
 * Reload methods work on tracked entities and do not save here. Export loads each service with its
 * non-deleted offerings, child offerings, fields, lists and queries, collects integration triggers
 * and referenced webhooks, and hands them to the model serializer; import deserializes, checks the
 * version and writes inside one transaction.
 */
using AutoMapper;
using AutoMapper.Internal;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Persistence.Extensions;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using MR.AspNetCore.Pagination;
using MR.EntityFrameworkCore.KeysetPagination;
using System.Linq.Expressions;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository
{
    using Service = Evmeto.AutomationPortal.Common.Domain.Model.Service;
    /// <summary>
    /// Context, PaginationService and ModelSerializer reach the methods through RepositoryBase, so
    /// every method here works against the context passed in and its change tracker.
    /// </summary>
    public class ServiceRepository(
        AppDbContext context,
        IPaginationService paginationService,
        IModelSerializer modelSerializer) : RepositoryBase(context, paginationService, modelSerializer), IServiceRepository
    {
        #region Query Operations

        public async Task<QueryResult<Service>> GetServicesAsync(ServiceQuery query)
        {
            // The sort dictionary is computed once and used twice, for the SQL ordering in
            // BuildServicesQuery and for the keyset columns, so both sides order by the same
            // fields; if they differed, cursor comparisons could skip or repeat rows between
            // pages.
            var sort = query.GetSortDictionary<Service>();
            // No active or id restriction here: every non-deleted service that passes the caller's
            // filter can appear.
            var queryable = BuildServicesQuery(query, onlyActive: false, serviceIds: null, sort: sort);
            // The builder callback names the key columns, and the lookup delegate loads the
            // reference service for a cursor through FindAsync, so a page position is given by a
            // service id rather than an offset.
            var dbServices = await PaginationService.KeysetPaginateAsync<Service>(
                queryable,
                builder =>
                {
                    BuildKeysetPaginationSort(sort, builder);
                },
                async id => await Context.Services.FindAsync(GetId<Service>(id)),
                query.PageSize);

            // FirstId and LastId come from the returned page so the caller can request the
            // neighbouring page; for a page holding ids 7, 3 and 9 they are 7 and 9, and both are
            // null when the page is empty.
            var services = new QueryResult<Service>(dbServices)
            {
                FirstId = dbServices.Data.FirstOrDefault()?.Id,
                LastId = dbServices.Data.Any() ? dbServices.Data[^1].Id : null
            };

            return services;
        }

        /// <summary>
        /// Same flow as GetServicesAsync, but only services whose Active flag is set and whose id
        /// is in serviceIds are eligible.
        /// </summary>
        public async Task<QueryResult<Service>> GetActiveServicesAsync(ServiceQuery query, IList<int> serviceIds)
        {
            var sort = query.GetSortDictionary<Service>();
            // Only the given services are listed: an empty list lists none.
            var queryable = BuildServicesQuery(query, onlyActive: true, serviceIds: serviceIds, sort: sort);
            var dbServices = await PaginationService.KeysetPaginateAsync<Service>(
                queryable,
                builder =>
                {
                    BuildKeysetPaginationSort(sort, builder);
                },
                async id => await Context.Services.FindAsync(GetId<Service>(id)),
                query.PageSize);

            var services = new QueryResult<Service>(dbServices)
            {
                FirstId = dbServices.Data.FirstOrDefault()?.Id,
                LastId = dbServices.Data.Any() ? dbServices.Data[^1].Id : null
            };

            return services;
        }

        /// <summary>
        /// Builds, without executing, the listing query shared by both list methods. AsNoTracking
        /// means the listed services are not tracked, so changes made to them are not saved unless
        /// they are attached again, for example through Update.
        /// </summary>
        private IQueryable<Service> BuildServicesQuery(ServiceQuery query, bool onlyActive, ICollection<int>? serviceIds, IDictionary<string, SortOrder> sort)
        {
            // Soft-deleted services are excluded from every listing, whatever the other options.
            var queryable = Context.Services.AsNoTracking().Where(s => !s.Deleted);
            if (onlyActive)
            {
                queryable = queryable.Where(s => s.Active);
            }

            // The id filter applies whenever a list is given, even an empty one. Null means no
            // restriction.
            if (serviceIds != null)
            {
                queryable = queryable.Where(s => serviceIds.Contains(s.Id));
            }

            // The caller's filter runs before sorting, and sorting before Take, so a limit keeps
            // the first rows in the requested order.
            queryable = queryable
                .ApplyQueryFilter(query.Filter)
                .ApplySort(sort);

            // A positive Limit caps the rows the pages are drawn from, and the pagination library
            // adds its cursor conditions and page size on top; for Limit 50 and PageSize 20 the
            // pages cover at most 50 services. Zero or a negative value leaves the query uncapped.
            if (query.Limit > 0)
            {
                queryable = queryable.Take(query.Limit);
            }

            return queryable;
        }
        
        /// <summary>
        /// Loads one service with its offerings and their fields. The query is tracked, so the
        /// returned entity can be changed and saved. Unlike the listings it applies no Deleted
        /// filter, so a soft-deleted service is still returned.
        /// </summary>
        public async Task<Result<Service>> GetServiceAsync(int serviceId)
        {
            var service = await Context.Services
                .Include(s => s.Offerings).ThenInclude(o => o.Fields)
                .Where(s => s.Id == serviceId)
                .SingleOrDefaultAsync();

            // A missing id is reported as ResourceNotFoundException, never as an empty Result.
            if(service == null)
            {
                throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(Service), serviceId));
            }

            return new Result<Service>(service);
        }


        /// <summary>
        /// Only stages the insert in the change tracker; the row, and any database-generated key,
        /// exist only after the context saves.
        /// </summary>
        public async Task<Result<Service>> AddAsync(Service service)
        {
            var entity = await Context.Services.AddAsync(service);
            return new Result<Service>(entity.Entity);
        }
        /// <summary>
        /// Overwrites the entity's property values with the current database row, discarding
        /// unsaved changes to them.
        /// </summary>
        public async Task ReloadAsync(Service service)
        {
            await Context.Entry(service).ReloadAsync();
        }

        /// <summary>
        /// Marks the service for deletion in the change tracker; nothing reaches the database until
        /// the context saves.
        /// </summary>
        public void Remove(Service service)
        {
            Context.Services.Remove(service);
        }

        /// <summary>
        /// Attaches the service as modified, so its properties are written on the next save, and
        /// returns the tracked instance.
        /// </summary>
        public Service Update(Service service)
        {
            var entity = Context.Services.Update(service);
            return entity.Entity;
        }

        /// <summary>
        /// Turns each sort entry into a keyset column. The accepted fields have to match the
        /// ordering given to the query in BuildServicesQuery, because the SQL ordering and the
        /// cursor comparison must use the same columns.
        /// </summary>
        private static void BuildKeysetPaginationSort(IDictionary<string, SortOrder> sort, KeysetPaginationBuilder<Service> builder)
        {
            foreach (var (fieldName, order) in sort)
            {
                switch (fieldName)
                {
                    case nameof(Service.Id):
                        // The builder returned by the overload is kept and extended by the next
                        // entry.
                        builder = BuildKeysetPaginationSort(builder, order, entity => entity.Id);
                        break;
                    case nameof(Service.Created):
                        builder = BuildKeysetPaginationSort(builder, order, entity => entity.Created);
                        break;
                    case nameof(Service.Updated):
                        builder = BuildKeysetPaginationSort(builder, order, entity => entity.Updated);
                        break;
                    case nameof(Service.Name):
                        builder = BuildKeysetPaginationSort(builder, order, entity => entity.Name);
                        break;
                    case nameof(Service.Owner):
                        builder = BuildKeysetPaginationSort(builder, order, entity => entity.Owner);
                        break;
                    default:
                        // Any field outside the five cases throws, and the message lists
                        // Service.SortableFields so the caller sees the accepted names.
                        var sortableFields = string.Join(",", Service.SortableFields);
                        throw new OrderByException(string.Format(Resources.NotSupportedOrderByField, fieldName, sortableFields));
                }
            }

            // Include Id key to create a unique index. Only add if user doesn't sort by Id to avoid duplicate.
            if (!sort.ContainsKey(nameof(Service.Id)))
            {
                // Example: a sort of Name descending becomes keyset columns Name descending then
                // Id ascending, so two services with the same name still have a strict order.
                builder.Ascending(entity => entity.Id);
            }
        }
        #endregion

        #region ImportExport

        /// <summary>
        /// Exports every non-deleted service. Each Include chain repeats the same Deleted filter on
        /// Offerings, Fields and Children because EF Core requires a filtered navigation that is
        /// included more than once to use an identical filter each time. Child offerings get
        /// markdown, fields, lists and queries but not their own integration triggers.
        /// </summary>
        public async Task<Result<Export>> ExportAsync()
        {
            var services = Context.Services
                .Include(service => service.IntegrationTriggers)
                .Where(service => service.Deleted == false)
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.IntegrationTriggers)
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.OfferingMarkdown)
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.List)
                .ThenInclude(l => l.Values.Where(lv => lv.Deleted == false).OrderBy(lv => lv.Order))
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query)
                .ThenInclude(q => q.QueryParameters.Where(qp => qp.Deleted == false))
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query)
                .ThenInclude(q => q.FieldParameters.Where(fp => fp.Deleted == false))
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query)
                .ThenInclude(q => q.QueryOutputs.Where(qo => qo.Deleted == false))
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query)
                .ThenInclude(q => q.Connection)
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Children.Where(offering => offering.Deleted == false)).ThenInclude(o => o.OfferingMarkdown)
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Children.Where(offering => offering.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.List)
                .ThenInclude(l => l.Values.Where(lv => lv.Deleted == false).OrderBy(lv => lv.Order))
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Children.Where(offering => offering.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query)
                .ThenInclude(q => q.QueryParameters.Where(qp => qp.Deleted == false))
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Children.Where(offering => offering.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query)
                .ThenInclude(q => q.FieldParameters.Where(fp => fp.Deleted == false))
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Children.Where(offering => offering.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query)
                .ThenInclude(q => q.QueryOutputs.Where(qo => qo.Deleted == false))
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Children.Where(offering => offering.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query)
                .ThenInclude(q => q.Connection);

            // Runs synchronously, and all matching services with their full graphs are loaded into
            // memory at once.
            var dbServices = services.ToList();

            // All root integration triggers are loaded without a filter, whichever services are
            // exported.
            var rootIntegrationTriggers = Context.RootIntegrationTriggers
                .Select(r => r)
                .ToList();

            var result = await SerializeServices(dbServices, rootIntegrationTriggers);
            return result;
        }

        /// <summary>
        /// Exports one service. GetExportService returns null both for an unknown id and for a
        /// soft-deleted service, and either case ends in ResourceNotFoundException.
        /// </summary>
        public async Task<Result<Export>> ExportAsync(int serviceId)
        {
            var dbService = await GetExportService(serviceId);

            var rootIntegrationTriggers = Context.RootIntegrationTriggers
                .Select(r => r)
                .ToList();

            if (dbService == null)
            {
                throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(Service), serviceId));
            }

            // A one-element list lets the single export share SerializeServices with the bulk
            // exports.
            var result = await SerializeServices(new List<Service>(1) { dbService }, rootIntegrationTriggers);
            return result;
        }

        /// <summary>
        /// Runs one GetExportService query per id in array order; the first missing or deleted id
        /// throws and nothing is exported. An empty array gives an export with no services but
        /// still with the root triggers, and a repeated id adds that service to the list again.
        /// </summary>
        public async Task<Result<Export>> ExportAsync(int[] serviceIds)
        {
            var services = new List<Service>();
            var rootIntegrationTriggers = Context.RootIntegrationTriggers
                .Select(r => r)
                .ToList();

            foreach (var serviceId in serviceIds)
            {
                var dbService = await GetExportService(serviceId);

                if (dbService == null)
                {
                    throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(Service), serviceId));
                }

                services.Add(dbService);
            }

            var result = await SerializeServices(services, rootIntegrationTriggers);
            return result;
        }

        /// <summary>
        /// Deserializes, checks the content, then writes everything in one transaction. An
        /// exception inside ImportServices leaves the transaction uncommitted, and disposing it
        /// when the method exits rolls the changes back. The error is rethrown as ImportException
        /// carrying only the original message.
        /// </summary>
        public async Task ImportAsync(ServiceImport importContent, string owner)
        {
            // validate import content version
            var serviceExport = await ModelSerializer.DeserializeServices(importContent);

            // A payload whose Services is null is rejected before any transaction is opened.
            if (serviceExport.Services == null)
            {
                throw new ImportException(Resources.ImportContainsNoServices);
            }

            // Only a BuildVersion that parses with a major below 4 is rejected: 3.9.1 fails, 4.0
            // passes, and a missing or unparsable value passes as well.
            if (Version.TryParse(serviceExport.BuildVersion, out var serviceVersion) && serviceVersion.Major < 4)
            {
                throw new ImportException(Resources.ImportVersionInvalid);
            }

            using var transaction = await Context.Database.BeginTransactionAsync();

            try
            {
                await Context.ImportServices(serviceExport, importContent.CollisionOptions, owner);

                await transaction.CommitAsync();
            }
            catch (Exception ex)
            {
                throw new ImportException(ex.Message);
            }
        }

        /// <summary>
        /// Loads the same graph as the full export, narrowed to one non-deleted service by id.
        /// Returns null when none matches.
        /// </summary>
        private async Task<Service?> GetExportService(int serviceId)
        {
            var services = Context.Services
                .Include(service => service.IntegrationTriggers)
                .Where(service => service.Deleted == false && service.Id == serviceId)
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.IntegrationTriggers)
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.OfferingMarkdown)
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.List)
                .ThenInclude(l => l.Values.Where(lv => lv.Deleted == false).OrderBy(lv => lv.Order))
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query)
                .ThenInclude(q => q.QueryParameters.Where(qp => qp.Deleted == false))
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query)
                .ThenInclude(q => q.FieldParameters.Where(fp => fp.Deleted == false))
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query)
                .ThenInclude(q => q.QueryOutputs.Where(qo => qo.Deleted == false))
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query)
                .ThenInclude(q => q.Connection)
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Children.Where(offering => offering.Deleted == false)).ThenInclude(o => o.OfferingMarkdown)
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Children.Where(offering => offering.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.List)
                .ThenInclude(l => l.Values.Where(lv => lv.Deleted == false).OrderBy(lv => lv.Order))
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Children.Where(offering => offering.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query)
                .ThenInclude(q => q.QueryParameters.Where(qp => qp.Deleted == false))
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Children.Where(offering => offering.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query)
                .ThenInclude(q => q.FieldParameters.Where(fp => fp.Deleted == false))
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Children.Where(offering => offering.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query)
                .ThenInclude(q => q.QueryOutputs.Where(qo => qo.Deleted == false))
                .Include(s => s.Offerings.Where(o => o.Deleted == false)).ThenInclude(o => o.Children.Where(offering => offering.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query)
                .ThenInclude(q => q.Connection);

            var dbService = await services.FirstOrDefaultAsync();

            return dbService;
        }

        /// <summary>
        /// Collects what the serializer needs besides the services: service triggers, offering
        /// triggers, the webhooks those triggers and the root triggers refer to, and those
        /// webhooks' headers. The headers step must come after webhook resolution because it reads
        /// from the resolved webhooks.
        /// </summary>
        private async Task<Result<Export>> SerializeServices(List<Service> services, List<RootIntegrationTrigger> rootIntegrationTriggers)
        {
            var serviceIntegrationTriggers = GetServiceIntegrationTriggers(services);
            var offeringIntegrationTriggers = GetOfferingIntegrationTriggers(services);
            var webhookIntegrations = GetWebhookIntegrations(rootIntegrationTriggers, serviceIntegrationTriggers,
                offeringIntegrationTriggers);
            var webhookIntegrationHeaders = GetWebhookIntegrations(webhookIntegrations);
            var result = await ModelSerializer.SerializeServices(services, rootIntegrationTriggers, webhookIntegrations, webhookIntegrationHeaders);

            return result;
        }

        private List<ServiceIntegrationTrigger> GetServiceIntegrationTriggers(List<Service> services)
        {
            var serviceIntegrationTriggers = new List<ServiceIntegrationTrigger>();

            foreach (var service in services)
            {
                // Relies on the export queries' Include of IntegrationTriggers to have filled each
                // collection.
                serviceIntegrationTriggers.AddRange(service.IntegrationTriggers);
            }

            return serviceIntegrationTriggers;
        }

        private List<OfferingIntegrationTrigger> GetOfferingIntegrationTriggers(List<Service> services)
        {
            var offeringIntegrationTriggers = new List<OfferingIntegrationTrigger>();

            foreach (var service in services)
            {
                // Only offerings directly under the service are visited; child offerings are not
                // walked here.
                foreach (var offering in service.Offerings)
                {
                    offeringIntegrationTriggers.AddRange(offering.IntegrationTriggers);
                }
            }

            return offeringIntegrationTriggers;
        }

        /// <summary>
        /// Resolves each webhook-type trigger to its webhook with a separate database query per
        /// trigger, loading the non-deleted headers with it. Triggers of other integration types
        /// are skipped, and a trigger whose webhook is missing or deleted yields null.
        /// </summary>
        private List<WebhookIntegration> GetWebhookIntegrations(List<RootIntegrationTrigger> rootIntegrationTriggers,
            List<ServiceIntegrationTrigger> serviceIntegrationTriggers,
            List<OfferingIntegrationTrigger> offeringIntegrationTriggers)
        {
            List<WebhookIntegration> webhookIntegrations = [
                .. rootIntegrationTriggers.Where((RootIntegrationTrigger rootIntegrationTrigger) =>
                    rootIntegrationTrigger.IntegrationType == IntegrationType.Webhook)
                .Select((RootIntegrationTrigger rootIntegrationTrigger) =>
                    Context.WebhookIntegrations
                        .Include(w => w.WebhookIntegrationHeaders.Where(h => h.Deleted == false))
                        .FirstOrDefault(w =>
                            w.Id == rootIntegrationTrigger.IntegrationId &&
                            w.Deleted == false)),
                .. serviceIntegrationTriggers.Where((ServiceIntegrationTrigger serviceIntegrationTrigger) =>
                        serviceIntegrationTrigger.IntegrationType == IntegrationType.Webhook)
                    .Select((ServiceIntegrationTrigger serviceIntegrationTrigger) =>
                        Context.WebhookIntegrations
                            .Include(w => w.WebhookIntegrationHeaders.Where(h => h.Deleted == false))
                            .FirstOrDefault(w =>
                                w.Id == serviceIntegrationTrigger.IntegrationId &&
                                w.Deleted == false)),
                .. offeringIntegrationTriggers.Where((OfferingIntegrationTrigger offeringIntegrationTrigger) =>
                        offeringIntegrationTrigger.IntegrationType == IntegrationType.Webhook)
                    .Select((OfferingIntegrationTrigger offeringIntegrationTrigger) =>
                        Context.WebhookIntegrations
                            .Include(w => w.WebhookIntegrationHeaders.Where(h => h.Deleted == false))
                            .FirstOrDefault(w =>
                                w.Id == offeringIntegrationTrigger.IntegrationId &&
                                w.Deleted == false))
            ];

            // Need to remove dupicate web hook which might be referenced by
            // multiple triggers.
            var distinctWebhookIntegrations = webhookIntegrations
                .Where(w => w != null)
                .DistinctBy((WebhookIntegration w) => w.Id).ToList();

            // Nulls are dropped before DistinctBy, which keeps the first occurrence in root,
            // service, offering order; if a root trigger and an offering trigger both point at
            // webhook 5, the list holds webhook 5 once.
            return distinctWebhookIntegrations;
        }

        /// <summary>
        /// Flattens the headers of the resolved webhooks into one list. The headers were loaded
        /// through an Include filtered on Deleted in the method above, and their order follows the
        /// webhook list.
        /// </summary>
        private List<WebhookIntegrationHeader> GetWebhookIntegrations(List<WebhookIntegration> webhookIntegrations)
        {
            var webIntegrationHeaders = new List<WebhookIntegrationHeader>();

            foreach (var webhookIntegration in webhookIntegrations)
            {
                webIntegrationHeaders.AddRange(webhookIntegration.WebhookIntegrationHeaders);
            }

            return webIntegrationHeaders;
        }
        #endregion
    }
}
