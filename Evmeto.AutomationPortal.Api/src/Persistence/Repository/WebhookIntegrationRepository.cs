/*
 * Lists, loads, stages changes to, exports and imports webhook integrations through the EF Core
 * context and services inherited from RepositoryBase. Listing builds a no-tracking projection that
 * skips soft-deleted rows, then keyset-paginates it with a column order derived from the same sort
 * dictionary. Add, Update and Remove only stage changes on the shared context, and none of them
 * saves. Export loads non-deleted integrations with their non-deleted headers and hands them to
 * the model serializer. Import deserializes the content, checks it, and runs the import inside a
 * database transaction.
 */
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

namespace Evmeto.AutomationPortal.Api.Persistence.Repository
{
    public class WebhookIntegrationRepository : RepositoryBase, IWebhookIntegrationRepository
    {
        public WebhookIntegrationRepository(
            AppDbContext context,
            IPaginationService paginationService,
            IModelSerializer modelSerializer)
            : base(context, paginationService, modelSerializer)
        { }

        /// <summary>
        /// The page's first and last item ids become FirstId and LastId, which stay null when the
        /// page is empty.
        /// </summary>
        public async Task<QueryResult<WebhookIntegration>> GetWebhookIntegrationsAsync(WebhookIntegrationQuery query)
        {
            var sort = query.GetSortDictionary<WebhookIntegration>();

            var integrations = BuildIntegrationsQuery(query, sort);

            // The cursor id is turned back into a full stored row with FindAsync. The keyset
            // comparisons use that row's Name, Id, Created, Updated or Owner columns, not the
            // projected copy.
            var pagedList = await PaginationService.KeysetPaginateAsync(
                integrations,
                builder => BuildKeysetPaginationSort(sort, builder),
                async id => await Context.WebhookIntegrations.FindAsync(GetId<WebhookIntegration>(id)),
                query.PageSize);

            return new QueryResult<WebhookIntegration>(pagedList)
            {
                FirstId = pagedList.Data.Any() ? pagedList.Data[0]?.Id : null,
                LastId = pagedList.Data.Any() ? pagedList.Data[pagedList.Data.Count - 1]?.Id : null
            };
        }

        public async Task<Result<WebhookIntegration>> GetWebhookIntegrationAsync(int webhookIntegrationId)
        {
            // Only non-deleted headers are loaded, but the integration's own Deleted flag is not
            // checked, so a soft-deleted integration is still returned by id.
            var result = await Context.WebhookIntegrations
                .Include(i => i.WebhookIntegrationHeaders.Where(h => h.Deleted == false))
                .SingleOrDefaultAsync(i => i.Id == webhookIntegrationId);

            // A missing row raises ResourceNotFoundException instead of returning an empty Result.
            return result is not null
                ? new Result<WebhookIntegration>(result)
                : throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(WebhookIntegration), webhookIntegrationId));
        }

        public async Task<Result<WebhookIntegration>> GetWebhookIntegrationForDelete(
            int webhookIntegrationId)
        {
            // Loads the whole graph needed for deletion: every header, including deleted ones, and
            // all trigger kinds with their services and offerings, with no Deleted filter
            // anywhere.
            var result = await Context.WebhookIntegrations
                .Include(i => i.WebhookIntegrationHeaders)
                .Include(i => i.RootIntegrationTriggers)
                .Include(i => i.ServiceIntegrationTriggers)
                    .ThenInclude(t => t.Service)
                .Include(i => i.OfferingIntegrationTriggers)
                    .ThenInclude(t => t.Offering)
                .SingleOrDefaultAsync(l => l.Id == webhookIntegrationId);

            return result is not null
                ? new Result<WebhookIntegration>(result)
                : throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(WebhookIntegration), webhookIntegrationId));
        }

        public async Task<Result<WebhookIntegration>> AddAsync(WebhookIntegration webhookIntegration)
        {
            // Names must be unique only among non-deleted integrations, so a new integration may
            // reuse the name of a soft-deleted one.
            if (Context.WebhookIntegrations.Any(w => w.Name == webhookIntegration.Name && w.Deleted == false))
            {
                throw new ConflictException(string.Format(Resources.ExistingResourceNameFound, nameof(WebhookIntegration), webhookIntegration.Name));
            }

            // The entity is only tracked as Added here; database-generated values appear after the
            // caller saves.
            var entry = await Context.WebhookIntegrations.AddAsync(webhookIntegration);

            return new Result<WebhookIntegration>(entry.Entity);
        }

        public async Task<Result<WebhookIntegrationHeader>> AddAsync(WebhookIntegrationHeader webhookIntegrationHeader)
        {
            // Headers get no uniqueness check, unlike integrations.
            var entry = await Context.WebhookIntegrationHeaders.AddAsync(webhookIntegrationHeader);

            return new Result<WebhookIntegrationHeader>(entry.Entity);
        }

        public async Task ReloadAsync(WebhookIntegration webhookIntegration)
        {
            // Overwrites the tracked entity's values with the database values, which discards any
            // unsaved changes made to it.
            await Context.Entry(webhookIntegration).ReloadAsync();
        }

        public void Remove(WebhookIntegration webhookIntegration)
        {
            // Marks the row for physical deletion at the next save; it does not set the Deleted
            // flag used elsewhere.
            Context.WebhookIntegrations.Remove(webhookIntegration);
        }

        public WebhookIntegration Update(WebhookIntegration webhookIntegration)
        {
            // The stored copy is read without tracking, so attaching the incoming instance with
            // Update below does not clash with a second tracked instance of the same key.
            var current = Context.WebhookIntegrations
                .AsNoTracking()
                .FirstOrDefault(w => w.Id == webhookIntegration.Id);

            // The conflict query runs only on a rename. For example, renaming "A" to "B" while a
            // non-deleted "B" exists throws, while saving "A" under the same name skips the check.
            // If no stored row is found, the check is skipped as well.
            if (current != null &&
                current.Name != webhookIntegration.Name &&
                Context.WebhookIntegrations.Any(w => w.Name == webhookIntegration.Name && w.Deleted == false))
            {
                throw new ConflictException(string.Format(Resources.ExistingResourceNameFound, nameof(WebhookIntegration), webhookIntegration.Name));
            }
            // Update marks the instance and the entities reachable from it for saving, so a full
            // graph passed in is written as a whole.
            var entity = Context.WebhookIntegrations.Update(webhookIntegration);

            return entity.Entity;
        }

        public WebhookIntegrationHeader Update(WebhookIntegrationHeader webhookIntegrationHeader)
        {
            var entity = Context.WebhookIntegrationHeaders.Update(webhookIntegrationHeader);

            return entity.Entity;
        }

        public async Task<Result<Export>> ExportAsync()
        {
            // Loads every non-deleted integration and its non-deleted headers into memory in one
            // synchronous query before serializing.
            var webhooks = Context.WebhookIntegrations
                .Where(q => q.Deleted == false)
                .Include(q => q.WebhookIntegrationHeaders.Where(h => h.Deleted == false))
                .ToList();

            return await ModelSerializer.SerializeWebhooks(webhooks);
        }

        public async Task<Result<Export>> ExportAsync(
            int webhookIntegrationId)
        {
            var webhookIntegration =
                await GetExportWebhook(webhookIntegrationId);

            // Null here means the id does not exist or the integration is soft-deleted.
            if (webhookIntegration == null)
            {
                throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(WebhookIntegration),
                    webhookIntegrationId));
            }

            return await ModelSerializer.SerializeWebhooks(new List<WebhookIntegration>() { webhookIntegration });
        }

        public async Task<Result<Export>> ExportAsync(
            int[] webhookIntegrationIds)
        {
            // The ids are exported in the given order. The first missing or deleted id aborts the
            // whole export, a repeated id is exported twice, and an empty array passes an empty
            // list to the serializer.
            var webhooks = new List<WebhookIntegration>();

            foreach (var webhookId in webhookIntegrationIds)
            {
                var webhook =
                    await GetExportWebhook(webhookId) ??
                    throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(WebhookIntegration), webhookId));

                webhooks.Add(webhook);
            }

            return await ModelSerializer.SerializeWebhooks(webhooks);
        }

        public async Task ImportAsync(WebhookIntegrationImport importContent, string owner)
        {
            var queryExport = await ModelSerializer.DeserializeWebhooks(importContent);

            // Only a null collection is rejected; an empty list of webhooks passes through to the
            // import.
            if (queryExport.WebhookIntegrations == null)
            {
                throw new ImportException(Resources.ImportContainsNoWebhooks);
            }

            // A version that cannot be parsed, or is absent, is accepted. "3.9.1" is rejected
            // because its major part is 3 < 4, while "4.0" passes.
            if (Version.TryParse(queryExport.BuildVersion, out var version) && version.Major < 4)
            {
                throw new ImportException(Resources.ImportVersionInvalid);
            }

            // If anything throws before CommitAsync, disposing the uncommitted transaction rolls
            // back all import writes.
            await using var transaction = await Context.Database.BeginTransactionAsync();

            try
            {
                await Context.ImportWebhooks(queryExport, importContent.CollisionOptions, owner);
                await transaction.CommitAsync();
            }
            catch (System.Exception ex)
            {
                // Any failure is rethrown as ImportException carrying only the message, so the
                // original exception type and stack are not kept.
                throw new ImportException(ex.Message);
            }
        }

        #region Private Methods

        /// <summary>
        /// Filters and the soft-delete check run on entity columns before the projection, and the
        /// projection leaves out headers. Links are deduplicated by trigger id. For example, if
        /// triggers 5 and 9 of one integration both name service 3, only trigger 5 yields a link,
        /// and a link is dropped entirely when its service or offering is soft-deleted.
        /// </summary>
        private IQueryable<WebhookIntegration> BuildIntegrationsQuery(WebhookIntegrationQuery query, IDictionary<string, SortOrder>? sort)
        {
            // Create a new WebhookIntegration to populate the data
            var integrations = this.Context.WebhookIntegrations.AsNoTracking()
                .Include(i => i.RootIntegrationTriggers)
                .Include(i => i.ServiceIntegrationTriggers)
                    .ThenInclude(t => t.Service)
                .Include(i => i.OfferingIntegrationTriggers)
                    .ThenInclude(t => t.Offering)
                .Where(i => i.Deleted == false)
                .ApplyQueryFilter(query.Filter)
                .Select(i => new WebhookIntegration
                {
                    Id = i.Id,
                    Created = i.Created,
                    Updated = i.Updated,
                    Deleted = i.Deleted,
                    Name = i.Name,
                    Description = i.Description,
                    Endpoint = i.Endpoint,
                    IncludeRequestData = i.IncludeRequestData,
                    Owner = i.Owner,
                    RootLink = i.RootIntegrationTriggers.Any(),
                    // One link per service or offering: a trigger is skipped when an earlier trigger of the
                    // same integration names the same one (this needs no SQL APPLY).
                    ServiceLinks = i.ServiceIntegrationTriggers.Where(t => t.Service.Deleted == false && !Context.ServiceIntegrationTriggers.Any(e => e.IntegrationId == t.IntegrationId && e.ServiceId == t.ServiceId && e.Id < t.Id)).Select(t => new ServiceLink()
                    {
                        Id = t.Service.Id,
                        Name = t.Service.Name
                    }).ToList(),
                    OfferingLinks = i.OfferingIntegrationTriggers.Where(t => t.Offering.Deleted == false && !Context.OfferingIntegrationTriggers.Any(e => e.IntegrationId == t.IntegrationId && e.OfferingId == t.OfferingId && e.Id < t.Id)).Select(t => new OfferingLink()
                    {
                        Id = t.Offering.Id,
                        Name = t.Offering.Name,
                        OfferingType = t.Offering.OfferingType
                    }).ToList()
                }).ApplySort(sort);

            // The limit is applied after sorting, so it keeps the first N rows in sort order and
            // caps the total across all pages. A limit of zero or less means no cap.
            if (query.Limit > 0)
            {
                integrations = integrations.Take(query.Limit);
            }

            return integrations;
        }

        /// <summary>
        /// Turns each sort entry, in dictionary order, into a keyset column. An unsupported field
        /// throws OrderByException listing WebhookIntegration.SortableFields.
        /// </summary>
        private static void BuildKeysetPaginationSort(
            IDictionary<string, SortOrder> sort,
            KeysetPaginationBuilder<WebhookIntegration> builder)
        {
            foreach (var (field, order) in sort)
            {
                switch (field)
                {
                    case nameof(WebhookIntegration.Name):
                        BuildKeysetPaginationSort(builder, order, entity => entity.Name);
                        break;

                    case nameof(WebhookIntegration.Id):
                        BuildKeysetPaginationSort(builder, order, entity => entity.Id);
                        break;

                    case nameof(WebhookIntegration.Created):
                        BuildKeysetPaginationSort(builder, order, entity => entity.Created);
                        break;

                    case nameof(WebhookIntegration.Updated):
                        BuildKeysetPaginationSort(builder, order, entity => entity.Updated);
                        break;

                    case nameof(WebhookIntegration.Owner):
                        BuildKeysetPaginationSort(builder, order, entity => entity.Owner);
                        break;

                    default:
                        var supportedFields = string.Join(",", WebhookIntegration.SortableFields);
                        throw new OrderByException(string.Format(Resources.NotSupportedOrderByField, field, supportedFields));
                }
            }

            // Keyset paging needs a unique order, so Id is appended ascending as a tiebreaker when
            // the caller did not sort by it. For example, {Name: descending} becomes Name
            // descending, then Id ascending.
            if (!sort.ContainsKey(nameof(WebhookIntegration.Id)))
            {
                builder.Ascending(entity => entity.Id);
            }
        }

        /// <summary>
        /// Returns null for ids that are missing or soft-deleted, and loads only non-deleted
        /// headers, matching the bulk export.
        /// </summary>
        private async Task<WebhookIntegration?> GetExportWebhook(
            int webhookIntegrationId)
        {
            var webhook = await this.Context.WebhookIntegrations
                .Where(l => l.Deleted == false && l.Id == webhookIntegrationId)
                .Include(q => q.WebhookIntegrationHeaders.Where(h => h.Deleted == false))
                .FirstOrDefaultAsync();

            return webhook;
        }
        #endregion
    }
}
