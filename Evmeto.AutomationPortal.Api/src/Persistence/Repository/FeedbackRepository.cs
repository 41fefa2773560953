/*
 * Lists, fetches, adds, reloads, purges and exports feedback records. A listing builds a
 * no-tracking query with the filter, sort and optional limit, then hands it to the keyset
 * pagination service. That service takes the same sort mapped to property selectors, plus a lookup
 * that turns a cursor id back into its reference entity. The returned page is wrapped with the ids
 * of its first and last rows. Exports load the entities and pass them to the model serializer. Any
 * missing id in an export by id throws ResourceNotFoundException. Add and Purge only stage changes
 * in the context.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using MR.AspNetCore.Pagination;
using MR.EntityFrameworkCore.KeysetPagination;
using Resources = Evmeto.AutomationPortal.Api.Resources;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;

public class FeedbackRepository : RepositoryBase, IFeedbackRepository {
    public FeedbackRepository(AppDbContext context, IPaginationService paginationService, IModelSerializer modelSerializer) : base(context, paginationService, modelSerializer) {
    }

    public async Task<QueryResult<Feedback>> GetFeedbackAsync(FeedbackQuery query) {
        // The same sort dictionary drives both the SQL ordering and the keyset columns, so cursor
        // comparisons follow the same order as the rows.
        IDictionary<string, SortOrder> sort = query.GetSortDictionary<Feedback>();
        IQueryable<Feedback> collectionBeforePagination = BuildFeedbackQuery(query, sort);

        // The lambda resolves a cursor id to its reference row through FindAsync, which can return
        // an instance the context already tracks before it queries the database.
        KeysetPaginationResult<Feedback> feedbackResult = await PaginationService.KeysetPaginateAsync(
            collectionBeforePagination, 
            (builder) => BuildKeysetPaginationSort(sort, builder), 
            async (id) => await Context.Feedback.FindAsync(GetId<Feedback>(id)), 
            query.PageSize
        );
        
        // Both ids are null on an empty page; a page holding ids 7, 8 and 9 gives FirstId 7 and
        // LastId 9.
        return new QueryResult<Feedback>(feedbackResult) {
            FirstId = !feedbackResult.Data.Any() ? null : feedbackResult.Data[0]?.Id,
            LastId = !feedbackResult.Data.Any() ? null : feedbackResult.Data[feedbackResult.Data.Count - 1]?.Id
        };
    }

    public async Task<Result<Feedback>> GetFeedbackAsync(int feedbackId) {
        Feedback? feedback = await Context.Feedback.SingleOrDefaultAsync(l => l.Id == feedbackId);

        return feedback == null ? throw new ResourceNotFoundException(String.Format(Resources.ResourceNotFound, nameof(Feedback), feedbackId)) : new Result<Feedback>(feedback);
    }

    public async Task<Result<Feedback>> AddAsync(Feedback feedback) {
        EntityEntry<Feedback> newEntry = await Context.Feedback.AddAsync(feedback);

        return new Result<Feedback>(newEntry.Entity);
    }

    public async Task ReloadAsync(Feedback feedback) {
        // Overwrites the tracked entity's values with the current database values, discarding any
        // unsaved changes to it.
        await Context.Entry(feedback).ReloadAsync();
    }

    public void Purge() {
        // RemoveRange loads every feedback row and marks each one for deletion; nothing is deleted
        // until the context is saved.
        Context.Feedback.RemoveRange(Context.Feedback.Select(Feedback => Feedback));
    }

    public async Task<Result<Export>> ExportAsync() {
        // Loads the whole table into memory with a synchronous query before serializing.
        List<Feedback> Feedback = Context.Feedback.ToList();
        return await ModelSerializer.SerializeFeedback(Feedback);
    }

    public async Task<Result<Export>> ExportAsync(int feedbackId) {
        Feedback? Feedback = await Context.Feedback.Where(s => s.Id == feedbackId).FirstOrDefaultAsync();
        if (Feedback == null) {
            throw new ResourceNotFoundException(String.Format(Resources.ResourceNotFound, nameof(Feedback), feedbackId));
        }
        
        return await ModelSerializer.SerializeFeedback([Feedback]);
    }

    /// <summary>
    /// Ids are looked up one query at a time, in the given order. The first missing id throws, and
    /// nothing is serialized. Duplicate ids give duplicate entries, and an empty array serializes
    /// an empty list.
    /// </summary>
    public async Task<Result<Export>> ExportAsync(int[] feedbackIds) {
        List<Feedback> feedbacks = [];
        foreach (int feedbackId in feedbackIds) {
            Feedback? Feedback = await Context.Feedback.Where(s => s.Id == feedbackId).FirstOrDefaultAsync();
            if (Feedback == null) {
                throw new ResourceNotFoundException(String.Format(Resources.ResourceNotFound, nameof(Feedback), feedbackId));
            }
            feedbacks.Add(Feedback);
        }
        return await ModelSerializer.SerializeFeedback(feedbacks);
    }

    private IQueryable<Feedback> BuildFeedbackQuery(FeedbackQuery query, IDictionary<string, SortOrder> sort) {
        IQueryable<Feedback> collectionBeforePagination = Context.Feedback
            .AsNoTracking()
            .ApplyQueryFilter(query.Filter)
            .ApplySort(sort);

        // A Limit of zero or below means no cap. Take runs after the sort, so it keeps the first N
        // rows in sort order, and pagination then pages within those N.
        if (query.Limit > 0) {
            collectionBeforePagination = collectionBeforePagination.Take(query.Limit);
        }

        return collectionBeforePagination;
    }

    /// <summary>
    /// Dictionary order sets the keyset column order. A field with no case here throws
    /// OrderByException naming the sortable fields.
    /// </summary>
    private static void BuildKeysetPaginationSort(IDictionary<string, SortOrder> sort, KeysetPaginationBuilder<Feedback> builder) {
        foreach ((string sortField, SortOrder sortOrder) in sort) {
            switch (sortField) {
                case nameof(Feedback.Id):
                    BuildKeysetPaginationSort(builder, sortOrder, (entity) => entity.Id);
                    break;
                case nameof(Feedback.Created):
                    BuildKeysetPaginationSort(builder, sortOrder, (entity) => entity.Created);
                    break;
                case nameof(Feedback.Url):
                    BuildKeysetPaginationSort(builder, sortOrder, (entity) => entity.Url);
                    break;
                case nameof(Feedback.User):
                    BuildKeysetPaginationSort(builder, sortOrder, (entity) => entity.User);
                    break;
                case nameof(Feedback.Text):
                    BuildKeysetPaginationSort(builder, sortOrder, (entity) => entity.Text);
                    break;
                default:
                    string allowedFields = String.Join(",", Feedback.SortableFields);
                    throw new OrderByException(String.Format(Resources.NotSupportedOrderByField, sortField, allowedFields));
            }
        }

        // Ensure there is unique column (Id) applied for consistent ordering
        if (!sort.ContainsKey(nameof(Feedback.Id))) {
            // For a sort of only Created descending, the keyset becomes Created descending then Id
            // ascending, so rows sharing a Created value still page in a fixed order.
            builder.Ascending((entity) => entity.Id);
        }
    }
}
