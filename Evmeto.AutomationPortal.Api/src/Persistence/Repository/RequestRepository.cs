/*
 * Reads and stages changes for automation requests and their history records through the shared EF
 * Core context. A list query first gets an AuthorizationInfo from the permission service;
 * administrators skip the offering lookups. It then filters, applies authorization, drops
 * soft-deleted rows and joins each request to its offering. After that it sorts, optionally caps
 * the row count and keyset-paginates, using a builder derived from the same sort dictionary.
 * Single-request reads throw not-found or forbidden exceptions instead of returning empty results.
 * The add, update and remove methods here only change tracking state and never call SaveChanges
 * themselves.
 */
using System.Linq.Expressions;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using MR.AspNetCore.Pagination;
using MR.EntityFrameworkCore.KeysetPagination;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;

public class RequestRepository : RepositoryBase, IRequestRepository
{
    /// <summary>
    /// Answers admin and developer checks, gives the current user name and decides which offerings
    /// or single requests the user may see.
    /// </summary>
    private readonly IPermissionSvc _permissionSvc;

    public RequestRepository(AppDbContext context, IPaginationService paginationService, IPermissionSvc permissionSvc, IModelSerializer modelSerializer) : base(context, paginationService, modelSerializer)
    {
        _permissionSvc = permissionSvc;
    }

    /// <summary>
    /// Overload for the current caller: it builds the authorization info first, then delegates to
    /// the overload that takes one explicitly.
    /// </summary>
    public async Task<QueryResult<Request>> GetRequestsAsync(RequestQuery query)
    {
        var authorizationInfo = await BuildAuthorizationInfo(query);
        return await GetRequestsAsync(query, authorizationInfo);
    }
    
    /// <summary>
    /// Filter order matters: the caller's filter, then the authorization filter, then the
    /// soft-delete exclusion. The inner join to Offerings also drops any request whose OfferingId
    /// matches no offering row. Sorting runs after the join, so it applies to the projected Request
    /// shape built by RequestOutputSelector.
    /// </summary>
    public async Task<QueryResult<Request>> GetRequestsAsync(RequestQuery query, AuthorizationInfo authorizationInfo)
    {
        var sort = query.GetSortDictionary<Request>();
        IQueryable<Request> queryable = Context.Requests.AsNoTracking()
                                               .ApplyQueryFilter(query.Filter)
                                               .ApplyAuthorizationFilter(authorizationInfo)
                                               .Where(r => !r.Deleted)
                                               .Join(
                                                     Context.Offerings,
                                                     r => r.OfferingId,
                                                     o => o.Id,
                                                     RequestOutputSelector)
                                               .ApplySort(sort);

        // A Limit of zero or less means no cap. A positive Limit caps the whole result set before
        // pagination, not just one page.
        if (query.Limit > 0)
        {
            queryable = queryable.Take(query.Limit);
        }

        // The lookup callback turns a cursor id into the tracked Request the keyset comparison
        // starts from. KeysetQueryModel(query) supplies the cursor and page size.
        KeysetPaginationResult<Request> result = await PaginationService.KeysetPaginateAsync(queryable,
                                                     builder => BuildKeysetPaginationSort(sort, builder),
                                                     async id => await Context.Requests.FindAsync(GetId<Request>(id)),
                                                     KeysetQueryModel(query));

        // FirstId and LastId come from the current page's first and last rows and are null when
        // the page is empty, so clients can ask for the next or previous page.
        return new QueryResult<Request>(result)
        {
            FirstId = result.Data.Any() ? result.Data[0].Id : null,
            LastId = result.Data.Any() ? result.Data[^1].Id : null
        };
    }

    /// <summary>
    /// For administrators only the user name and admin flag are set: the authorized-offering lists
    /// stay at their defaults and the developer flag is never queried. For everyone else the two
    /// lists of authorized offering ids are filled, one per group type.
    /// </summary>
    private async Task<AuthorizationInfo> BuildAuthorizationInfo(RequestQuery query)
    {
        if (_permissionSvc.IsAdministrator())
        {
            // administrators have access to everything so no need for any filtering
            return new AuthorizationInfo
            {
                CurrentUser        = _permissionSvc.GetUserName(),
                CurrentUserIsAdmin = _permissionSvc.IsAdministrator()
            };
        }

        // NOTE: the filored combinations are not processed when the current user is administrator
        var offeringFilter = new OfferingFilter();
        // Only the offering-related filter values that are set are copied, so the authorization
        // lookup covers the same offerings the request filter targets rather than every offering.
        if (query.Filter?.OfferingId != null)
        {
            offeringFilter.Id = query.Filter.OfferingId;
        }
        if (query.Filter?.OfferingName != null)
        {
            offeringFilter.Name = query.Filter.OfferingName;
        }
        if (query.Filter?.ServiceId != null)
        {
            offeringFilter.ServiceId = query.Filter.ServiceId;
        }

        // Only active, non-deleted offerings of type Offering are candidates, so requests on
        // inactive, deleted or other-type offerings never grant access to non-admins.
        IQueryable<Offering> offeringQueryable = Context.Offerings.AsNoTracking()
                                                        .Where(o => !o.Deleted && o.Active && o.OfferingType == OfferingType.Offering)
                                                        .ApplyQueryFilter(offeringFilter);

        // Loads the candidate offerings that the permission service will check against the user's
        // groups.
        var offerings = await OfferingRepository.GetOfferingsForAuthorizationCheck(offeringQueryable);

        // Offerings the user reaches through their approval or team group membership.
        var authorizedOfferingsForApprovalAndTeamGroups = (await _permissionSvc.GetAuthorizedOfferingsAsync(offerings, OfferingGroupType.ApprovalAndTeamGroup))
                                                        .Select(o => o.Id)
                                                        .ToList();
        
        // Offerings the user reaches through the AD security group, kept apart from the approval
        // and team list so the authorization filter can treat them differently.
        var authorizedOfferingsForSecurityGroups = (await _permissionSvc.GetAuthorizedOfferingsAsync(offerings, OfferingGroupType.AdSecurityGroup))
                                                 .Select(o => o.Id)
                                                 .ToList();
        var currentUser = _permissionSvc.GetUserName();

        return new AuthorizationInfo
        {
            AuthorizedOfferings =
            {
                ForApprovalAndTeamGroups = authorizedOfferingsForApprovalAndTeamGroups,
                ForSecurityGroups        = authorizedOfferingsForSecurityGroups
            },
            CurrentUser            = currentUser,
            CurrentUserIsAdmin     = _permissionSvc.IsAdministrator(),
            CurrentUserIsDeveloper = _permissionSvc.IsDeveloper()
        };
    }
    
    // NOTE: This exists due to the fact that after the Request Data Handler in the PowerShell Automation MC will update request fields, it will delete any fields not included from the persisted Request
    // e.g. sending this object to the Automation Portal via HTTP-POST or HTTP-PUT will still result in the OfferingName and ServiceAdGroups being dropped without this expression forcing their inclusion in the result.
    private static Expression<Func<Request, Offering, Request>> RequestOutputSelector =>
        (request, offering) => new Request
        {
            Id              = request.Id,
            CostSaved       = request.CostSaved,
            Created         = request.Created,
            Deleted         = request.Deleted,
            ExternalId      = request.ExternalId,
            Message         = request.Message,
            OfferingId      = request.OfferingId,
            OfferingName    = request.OfferingName,
            RequestedBy     = request.RequestedBy,
            RunbookOwner    = request.RunbookOwner,
            ServiceId       = request.ServiceId,
            ServiceName     = request.ServiceName,
            State           = request.State,
            StateReason     = request.StateReason,
            Tag             = request.Tag,
            TimeSaved       = request.TimeSaved,
            UniqueId        = request.UniqueId,
            Updated         = request.Updated,
            Offering = new Offering
            {
                Id               = offering.Id,
                Active           = offering.Active,
                AdApprovalGroup  = offering.AdApprovalGroup,
                AdSecurityGroup  = offering.AdSecurityGroup,
                AdTeamGroup      = offering.AdTeamGroup,
                Deleted          = offering.Deleted
            },
        };
    
    /// <summary>
    /// Loads a tracked request together with its offering, the offering's fields and its secure
    /// data, so the result can be changed and saved. Unlike the list query, soft-deleted requests
    /// are not excluded. A missing id throws ResourceNotFoundException, and a request the
    /// permission service rejects throws ResourceForbiddenException.
    /// </summary>
    public async Task<Result<Request>> GetRequestAsync(int requestId)
    {
        Request? request = await Context.Requests
            .Include(r => r.Offering)
            .ThenInclude(o => o.Fields)
            .Include(r => r.SecureData)
            .SingleOrDefaultAsync(i => i.Id == requestId);

        if (request is null)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(Request), requestId));
        }

        var isAuthorized = await _permissionSvc.IsRequestAuthorizedAsync(request);

        if (!isAuthorized)
        {
            throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(Request), requestId));
        }

        return new Result<Request>(request);
    }
    
    /// <summary>
    /// Skips the permission check and loads only the Offering, which is what callers need to run
    /// their own authorization decision. A missing id still throws ResourceNotFoundException.
    /// </summary>
    public async Task<Result<Request>> GetRequestForAuthorizationCheckAsync(int requestId)
    {
        Request? request = await Context.Requests.Include(r => r.Offering)
                                        .SingleOrDefaultAsync(i => i.Id == requestId);

        if (request is null)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(Request), requestId));
        }

        return new Result<Request>(request);
    }

    /// <summary>
    /// Authorizes against the parent request before reading any history, so a forbidden request
    /// exposes none of its history. The parent id filter is applied before the caller's filter, so
    /// the caller can't widen the result to other requests.
    /// </summary>
    public async Task<QueryResult<RequestHistory>> GetRequestHistoryAsync(int requestId, RequestHistoryQuery query)
    {
        Request? request = await Context.Requests.Include(r => r.Offering)
                                        .SingleOrDefaultAsync(i => i.Id == requestId);

        if (request is null)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(Request), requestId));
        }

        var isAuthorized = await _permissionSvc.IsRequestAuthorizedAsync(request);

        if (!isAuthorized)
        {
            throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(Request), requestId));
        }

        IDictionary<string, SortOrder> sort = query.GetSortDictionary<RequestHistory>();
        IQueryable<RequestHistory> queryable = Context.RequestHistories.AsNoTracking()
                                                      .Where(history => history.RequestId == requestId)
                                                      .ApplyQueryFilter(query.Filter)
                                                      .ApplySort(sort);

        if (query.Limit > 0)
        {
            queryable = queryable.Take(query.Limit);
        }

        // Unlike the request list, only query.PageSize is passed here as the pagination argument.
        KeysetPaginationResult<RequestHistory> result = await PaginationService.KeysetPaginateAsync(queryable,
                                                             builder => BuildKeysetPaginationSort(sort, builder),
                                                             async id => await Context.RequestHistories.FindAsync(GetId<RequestHistory>(id)),
                                                             query.PageSize);

        return new QueryResult<RequestHistory>(result)
        {
            FirstId = result.Data.Any() ? result.Data[0].Id : null,
            LastId = result.Data.Any() ? result.Data[^1].Id : null
        };
    }

    /// <summary>
    /// FindAsync looks up by primary key and checks entities already tracked by the context before
    /// querying the database. An unknown state name throws instead of returning null.
    /// </summary>
    public async Task<Result<RequestState>> GetRequestState(string state)
    {
        RequestState? requestState = await Context.RequestStates.FindAsync(state);

        if (requestState is null)
        {
            throw new ResourceNotFoundException(string.Format(Resources.RequestStateNotFound, state));
        }

        return new Result<RequestState>(requestState);
    }

    /// <summary>
    /// Only marks the request as Added. The returned entity is the same tracked instance and is
    /// persisted when the context is saved.
    /// </summary>
    public async Task<Result<Request>> AddAsync(Request request)
    {
        EntityEntry<Request> entityEntry = await Context.Requests.AddAsync(request);
        return new Result<Request>(entityEntry.Entity);
    }

    /// <summary>
    /// Stages a history row the same way as AddAsync; nothing is written until the context is
    /// saved.
    /// </summary>
    public async Task<Result<RequestHistory>> AddHistoryAsync(RequestHistory requestHistory)
    {
        EntityEntry<RequestHistory> entityEntry = await Context.RequestHistories.AddAsync(requestHistory);
        return new Result<RequestHistory>(entityEntry.Entity);
    }
    
    /// <summary>
    /// Stages secure data as Added on the shared context; it is written together with the other
    /// pending changes.
    /// </summary>
    public async Task<Result<SecureRequestData>> AddSecureRequestDataAsync(SecureRequestData secureRequestData)
    {
        EntityEntry<SecureRequestData> entityEntry = await Context.SecureRequestData.AddAsync(secureRequestData);
        return new Result<SecureRequestData>(entityEntry.Entity);
    }

    /// <summary>
    /// Overwrites the tracked request's property values with the current database values,
    /// discarding any unsaved changes to them.
    /// </summary>
    public async Task ReloadAsync(Request request)
    {
        await Context.Entry(request).ReloadAsync();
    }

    /// <summary>
    /// Attaches the request and marks it for update, so on save all its properties are written, not
    /// only the changed ones.
    /// </summary>
    public Request Update(Request request)
    {
        EntityEntry<Request> entityEntry = Context.Requests.Update(request);
        return entityEntry.Entity;
    }

    /// <summary>
    /// Marks the request as Deleted, so saving removes the row itself rather than setting the
    /// Deleted flag that the list query filters on.
    /// </summary>
    public void Remove(Request request)
    {
        Context.Requests.Remove(request);
    }

    /// <summary>
    /// Turns each sort entry, in dictionary order, into a keyset column. An unsupported property
    /// name throws OrderByException listing Request.SortableFields. Keyset pagination needs a
    /// unique order, so Id is added as the final tiebreaker when it wasn't requested. For example,
    /// {Created: Descending} becomes Created descending, then Id ascending.
    /// </summary>
    private static void BuildKeysetPaginationSort(IDictionary<string, SortOrder> sort, KeysetPaginationBuilder<Request> builder)
    {
        foreach ((var propertyName, SortOrder sortOrder) in sort)
        {
            switch (propertyName)
            {
                case nameof(Request.Id):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.Id);
                    break;
                case nameof(Request.Created):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.Created);
                    break;
                case nameof(Request.Updated):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.Updated);
                    break;
                case nameof(Request.CostSaved):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.CostSaved);
                    break;
                case nameof(Request.ExternalId):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.ExternalId);
                    break;
                case nameof(Request.OfferingId):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.OfferingId);
                    break;
                case nameof(Request.OfferingName):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.OfferingName);
                    break;
                case nameof(Request.RequestedBy):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.RequestedBy);
                    break;
                case nameof(Request.RunbookOwner):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.RunbookOwner);
                    break;
                case nameof(Request.ServiceId):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.ServiceId);
                    break;
                case nameof(Request.ServiceName):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.ServiceName);
                    break;
                case nameof(Request.State):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.State);
                    break;
                case nameof(Request.StateReason):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.StateReason);
                    break;
                case nameof(Request.Tag):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.Tag);
                    break;
                case nameof(Request.TimeSaved):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.TimeSaved);
                    break;
                default:
                    var sortableFieldList = string.Join(",", Request.SortableFields);
                    throw new OrderByException(string.Format(Resources.NotSupportedOrderByField, propertyName, sortableFieldList));
            }
        }

        // Without this, rows with equal sort values, such as two requests with the same Created,
        // could be skipped or repeated across pages.
        if (!sort.ContainsKey(nameof(Request.Id)))
        {
            builder.Ascending(entity => entity.Id);
        }
    }

    /// <summary>
    /// Same mapping for history records, with five sortable columns. Unknown names throw with
    /// RequestHistory.SortableFields, and Id is again added as the tiebreaker.
    /// </summary>
    private static void BuildKeysetPaginationSort(IDictionary<string, SortOrder> sort, KeysetPaginationBuilder<RequestHistory> builder)
    {
        foreach ((var propertyName, SortOrder sortOrder) in sort)
        {
            switch (propertyName)
            {
                case nameof(RequestHistory.Id):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.Id);
                    break;
                case nameof(RequestHistory.Created):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.Created);
                    break;
                case nameof(RequestHistory.RequestId):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.RequestId);
                    break;
                case nameof(RequestHistory.Action):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.Action);
                    break;
                case nameof(RequestHistory.User):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.User);
                    break;
                default:
                    var sortableFieldList = string.Join(",", RequestHistory.SortableFields);
                    throw new OrderByException(string.Format(Resources.NotSupportedOrderByField, propertyName, sortableFieldList));
            }
        }

        // Example: sorting by User ascending pages by User, then by Id ascending, so history rows
        // with the same user still keep a stable order.
        if (!sort.ContainsKey(nameof(RequestHistory.Id)))
        {
            builder.Ascending(entity => entity.Id);
        }
    }
}
