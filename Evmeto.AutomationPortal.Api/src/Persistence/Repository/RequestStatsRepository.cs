/*
 * Computes request statistics from AppDbContext: overall totals, counts per state and per
 * requester, and per-offering or per-service counts, cost saved and time saved. Every method
 * builds the same base query: untracked requests narrowed by the caller's filter, then by the
 * authorization info, then with soft-deleted rows removed. The cost and time variants also keep
 * only Closed or Complete requests. Grouped rows are ordered by ApplySort; all but the totals and
 * per-state results then go through keyset pagination, whose sort a local function builds from the
 * same sort dictionary plus the group key as a tie-breaker.
 */
using System.Linq.Expressions;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using MR.AspNetCore.Pagination;
using MR.EntityFrameworkCore.KeysetPagination;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;
using Service = Evmeto.AutomationPortal.Common.Domain.Model.Service;
/// <summary>
/// The sort-builder helper it calls, BuildKeysetPaginationSort, is qualified with RepositoryBase;
/// the constructor only forwards its dependencies to that base.
/// </summary>
public class RequestStatsRepository : RepositoryBase, IRequestStatsRepository
{
	/// <summary>
	/// Values compared with Request.State inside the queries. Closed and Complete form the
	/// completed set, and New, Pending Approval, Approved and In Progress form the open set. A
	/// request in any other state adds to the total count but to neither the open nor the completed
	/// count.
	/// </summary>
	private const string Closed = "Closed";
	private const string Complete = "Complete";
	private const string New = "New";
	private const string Pending = "Pending Approval";
	private const string Approved = "Approved";
	private const string InProgress = "In Progress";
	private const string Rejected = "Rejected";

	public RequestStatsRepository(AppDbContext context, IPaginationService paginationService, IModelSerializer modelSerializer)
		: base(context, paginationService, modelSerializer)
	{
	}

	#region General
	/// <summary>
	/// Produces one summary by issuing several separate queries over the same composed IQueryable;
	/// each awaited CountAsync or SumAsync is its own database round trip.
	/// </summary>
	public async Task<Result<RequestTotalStats>> GetRequestTotalStatsAsync(RequestTotalStatsQuery query, AuthorizationInfo authorizationInfo)
	{
		// Composed but not executed here; AsNoTracking keeps the read-only rows out of the change
		// tracker.
		var requests = Context.Requests
			.AsNoTracking()
			.ApplyQueryFilter(query.Filter)
			.ApplyAuthorizationFilter(authorizationInfo)
			.Where(r => !r.Deleted);

		int totalRequests = await requests.CountAsync();

		// The completed set is reused for the completed count, both sums and the lead-time
		// subquery.
		var completedRequests = requests.Where(r => r.State == Closed || r.State == Complete);

		int totalRequestsCompleted = await completedRequests.CountAsync();

		// Open counts only the four listed states, so total minus open minus completed gives the
		// requests in other states.
		int openRequests = await requests.CountAsync(r => r.State == New || r.State == Pending || r.State == Approved || r.State == InProgress);

		// With no completed requests the sum query is skipped and 0 is used directly.
		int completedRequestTimeSaved = totalRequestsCompleted > 0 ? await completedRequests.SumAsync(r => r.TimeSaved) : 0;

        // Lead time is the summed CompletionSLA of every SLA report whose RequestId is in the
        // completed set, divided by the completed count; the id set stays a subquery instead of
        // being loaded. Example: three completed requests with reports of 2, 4 and 6 give 12 / 3 =
        // 4. The count guard avoids dividing by zero.
        decimal leadTime = totalRequestsCompleted > 0 ? (await Context.RequestSlaReports.Where(rsr => completedRequests.Select(c => c.Id).Contains(rsr.RequestId)).SumAsync(rsr => rsr.CompletionSLA)) / totalRequestsCompleted : 0;
		decimal totalCostSaved = await completedRequests.SumAsync(r => r.CostSaved);

		// ClosedRequestCount holds the combined Closed plus Complete count.
		var requestTotalStats = new RequestTotalStats()
		{
			TotalRequestCount = totalRequests,
			ClosedRequestCount = totalRequestsCompleted,
			OpenRequestCount = openRequests,
			TotalTimeSaved = completedRequestTimeSaved,
			LeadTime = leadTime,
			TotalCostSaved = totalCostSaved
		};
		return new Result<RequestTotalStats>(requestTotalStats);
	}

	/// <summary>
	/// Returns one row per state value that occurs among the visible requests, with no paging; a
	/// state with no requests produces no row rather than a zero.
	/// </summary>
	public async Task<RequestStateStatsQueryResult> GetRequestStateStatsAsync(RequestStateStatsQuery query, AuthorizationInfo authorizationInfo)
	{
		// The sort dictionary is typed to RequestStateStats, so keys are field names of the result
		// rows, not of the request entity.
		var sort = query.GetSortDictionary<RequestStateStats>();

		var requests = Context.Requests
			.AsNoTracking()
			.ApplyQueryFilter(query.Filter)
			.ApplyAuthorizationFilter(authorizationInfo)
			.Where(r => !r.Deleted);

		var stats = await requests
			.GroupBy(r => new { r.State })
			.Select(grouping => new RequestStateStats()
			{
				State = grouping.Key.State,
				RequestCount = grouping.Count()
			})
			.ApplySort(sort)
			.ToListAsync();

		return new RequestStateStatsQueryResult()
		{
			Items = stats
		};
	}

	/// <summary>
	/// Counts requests per RequestedBy value and returns one keyset page of those groups, with
	/// RequestedBy serving as the cursor id.
	/// </summary>
	public async Task<RequestUserStatsQueryResult> GetRequestUserStatsAsync(RequestUserStatsQuery query, AuthorizationInfo authorizationInfo)
	{
		// Turns each sort entry into a keyset column in dictionary order; a field outside the
		// switch throws OrderByException whose message lists SortableFields.
		static void BuildKeysetPaginationSort(IDictionary<string, SortOrder> sort, KeysetPaginationBuilder<RequestUserStats> builder)
		{
			foreach (var (field, order) in sort)
			{
				switch (field)
				{
					case nameof(RequestUserStats.RequestedBy):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.RequestedBy);
						break;
					case nameof(RequestUserStats.RequestCount):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.RequestCount);
						break;
					default:
						var availableSortCriteria = string.Join(",", RequestUserStats.SortableFields);
						throw new OrderByException(string.Format(Resources.NotSupportedOrderByField, field, availableSortCriteria));
				}
			}

			// Keyset paging needs a unique final column so no row is skipped or repeated across
			// pages; RequestedBy is the group key, so it is unique per row. Example: two users
			// both with RequestCount 5 under a descending count sort are ordered by RequestedBy
			// ascending.
			if (!sort.ContainsKey(nameof(RequestUserStats.RequestedBy)))
			{
				builder.Ascending(static stat => stat.RequestedBy);
			}
		}

		var sort = query.GetSortDictionary<RequestUserStats>();

		var requests = Context.Requests
			.AsNoTracking()
			.ApplyQueryFilter(query.Filter)
			.ApplyAuthorizationFilter(authorizationInfo)
			.Where(r => !r.Deleted);

		// Grouping only by RequestedBy yields exactly one row per requester.
		var statsQuery = requests.GroupBy(r => new { r.RequestedBy })
			.Select(grouping => new RequestUserStats()
			{
				RequestedBy = grouping.Key.RequestedBy,
				RequestCount = grouping.Count()
			})
			.ApplySort(sort);

		// A positive Limit caps how many groups take part; zero or a negative value leaves the
		// query uncapped. Take comes after ApplySort, so it keeps the first N rows in the
		// requested order.
		if (query.Limit > 0)
		{
			statsQuery = statsQuery.Take(query.Limit);
		}

		// The id lookup reruns statsQuery filtered to the group whose RequestedBy equals the
		// cursor id, so the reference row for the page boundary is recomputed from current data.
		var stats = await PaginationService.KeysetPaginateAsync(
			statsQuery,
			builder => BuildKeysetPaginationSort(sort, builder),
			async id =>
				await statsQuery.FirstOrDefaultAsync(rec => rec.RequestedBy == id), query.PageSize);

		// FirstId and LastId are the RequestedBy values of the page's first and last rows,
		// matching what the id lookup above expects; both are null for an empty page.
		return new RequestUserStatsQueryResult(stats)
		{
			FirstId = stats.Data.Any() ? stats.Data[0]?.RequestedBy : null,
			LastId = stats.Data.Any() ? stats.Data[^1]?.RequestedBy : null
		};
	}

	#endregion

	#region Requests per Offering
	/// <summary>
	/// Counts visible, non-deleted requests per offering, returning one keyset page keyed by
	/// OfferingId.
	/// </summary>
	public async Task<QueryResult<RequestCountPerOffering>> GetRequestCountPerOfferingAsync(RequestOfferingStatsQuery query, AuthorizationInfo authorizationInfo)
	{
		// Same scheme as the per-user builder, with OfferingId as the appended ascending
		// tie-breaker.
		static void BuildKeysetPaginationSort(IDictionary<string, SortOrder> sort, KeysetPaginationBuilder<RequestCountPerOffering> builder)
		{
			foreach (var (field, order) in sort)
			{
				switch (field)
				{
					case nameof(RequestCountPerOffering.OfferingId):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.OfferingId);
						break;
					case nameof(RequestCountPerOffering.OfferingName):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.OfferingName);
						break;
					case nameof(RequestCountPerOffering.RequestCount):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.RequestCount);
						break;
					default:
						var availableSortCriteria = string.Join(",", RequestCountPerOffering.SortableFields);
						throw new OrderByException(string.Format(Resources.NotSupportedOrderByField, field, availableSortCriteria));
				}
			}

			if (!sort.ContainsKey(nameof(RequestCountPerOffering.OfferingId)))
			{
				builder.Ascending(static stat => stat.OfferingId);
			}
		}

		var sort = query.GetSortDictionary<RequestCountPerOffering>();

		// The offering is reached so the grouping can read its Color through the navigation.
		var requests = Context.Requests
			.AsNoTracking()
			.ApplyQueryFilter(query.Filter)
			.ApplyAuthorizationFilter(authorizationInfo)
			.Where(r => !r.Deleted)
			.Include(r => r.Offering);

		// The key combines the request's OfferingId and OfferingName with the offering's Color, so
		// each distinct combination becomes its own row.
		var statsQuery = requests
			.GroupBy(r => new { r.OfferingId, r.OfferingName, r.Offering.Color })
			.Select(grouping => new RequestCountPerOffering()
			{
				OfferingId = grouping.Key.OfferingId,
				OfferingName = grouping.Key.OfferingName,
				OfferingColor = grouping.Key.Color,
				RequestCount = grouping.Count()
			})
			.ApplySort(sort);

		// A positive Limit keeps only the first N sorted groups; zero or less applies no cap.
		if (query.Limit > 0)
		{
			statsQuery = statsQuery.Take(query.Limit);
		}

		// The cursor id is converted with GetId<Offering> before it is compared with OfferingId to
		// fetch the reference row.
		var stats = await PaginationService.KeysetPaginateAsync(
			statsQuery,
			builder =>
				BuildKeysetPaginationSort(sort, builder),
			async id =>
				await statsQuery.FirstOrDefaultAsync(rec => rec.OfferingId == GetId<Offering>(id)), query.PageSize);

		// Page boundaries are reported as the OfferingId of the first and last rows, or null when
		// the page is empty.
		return new QueryResult<RequestCountPerOffering>(stats)
		{
			FirstId = stats.Data.Any() ? stats.Data[0]?.OfferingId : null,
			LastId = stats.Data.Any() ? stats.Data[^1]?.OfferingId : null
		};
	}
	/// <summary>
	/// Sums CostSaved per offering over completed requests only, so open or other-state requests
	/// never add to the savings.
	/// </summary>
	public async Task<QueryResult<RequestCostSavedPerOffering>> GetRequestCostSavedPerOfferingAsync(RequestOfferingStatsQuery query, AuthorizationInfo authorizationInfo)
	{
		// Sort columns are OfferingId, OfferingName and CostSaved; OfferingId is appended
		// ascending when absent so the keyset order is total.
		static void BuildKeysetPaginationSort(IDictionary<string, SortOrder> sort, KeysetPaginationBuilder<RequestCostSavedPerOffering> builder)
		{
			foreach (var (field, order) in sort)
			{
				switch (field)
				{
					case nameof(RequestCostSavedPerOffering.OfferingId):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.OfferingId);
						break;
					case nameof(RequestCostSavedPerOffering.OfferingName):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.OfferingName);
						break;
					case nameof(RequestCostSavedPerOffering.CostSaved):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.CostSaved);
						break;
					default:
						var availableSortCriteria = string.Join(",", RequestCostSavedPerOffering.SortableFields);
						throw new OrderByException(string.Format(Resources.NotSupportedOrderByField, field, availableSortCriteria));
				}
			}

			if (!sort.ContainsKey(nameof(RequestCostSavedPerOffering.OfferingId)))
			{
				builder.Ascending(static stat => stat.OfferingId);
			}
		}

		var sort = query.GetSortDictionary<RequestCostSavedPerOffering>();

		var requests = Context.Requests
			.AsNoTracking()
			.ApplyQueryFilter(query.Filter)
			.ApplyAuthorizationFilter(authorizationInfo)
			.Where(r => (r.State == Closed || r.State == Complete) && !r.Deleted)
			.Include(r => r.Offering);

		// The Where runs after the sum, so an offering appears only if its total is positive.
		// Example: savings of 5 and -5 sum to 0 and the offering is dropped.
		var statsQuery = requests
			.GroupBy(r => new { r.OfferingId, r.OfferingName, r.Offering.Color })
			.Select(grouping => new RequestCostSavedPerOffering()
			{
				OfferingId = grouping.Key.OfferingId,
				OfferingName = grouping.Key.OfferingName,
				OfferingColor = grouping.Key.Color,
				CostSaved = grouping.Sum(r => r.CostSaved)
			})
			.Where(grouping => grouping.CostSaved > 0)
			.ApplySort(sort);

		if (query.Limit > 0)
		{
			statsQuery = statsQuery.Take(query.Limit);
		}

		// The reference-row lookup reapplies the positive-total filter through statsQuery, so a
		// cursor offering whose total is no longer positive yields no row.
		var stats = await PaginationService.KeysetPaginateAsync(
			statsQuery,
			builder =>
				BuildKeysetPaginationSort(sort, builder),
			async id =>
				await statsQuery.FirstOrDefaultAsync(rec => rec.OfferingId == GetId<Offering>(id)), query.PageSize);

		return new QueryResult<RequestCostSavedPerOffering>(stats)
		{
			FirstId = stats.Data.Any() ? stats.Data[0]?.OfferingId : null,
			LastId = stats.Data.Any() ? stats.Data[^1]?.OfferingId : null
		};
	}
	/// <summary>
	/// Mirrors the cost-saved method, summing TimeSaved instead of CostSaved over completed
	/// requests.
	/// </summary>
	public async Task<QueryResult<RequestTimeSavedPerOffering>> GetRequestTimeSavedPerOfferingAsync(RequestOfferingStatsQuery query, AuthorizationInfo authorizationInfo)
	{
		static void BuildKeysetPaginationSort(IDictionary<string, SortOrder> sort, KeysetPaginationBuilder<RequestTimeSavedPerOffering> builder)
		{
			foreach (var (field, order) in sort)
			{
				switch (field)
				{
					case nameof(RequestTimeSavedPerOffering.OfferingId):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.OfferingId);
						break;
					case nameof(RequestTimeSavedPerOffering.OfferingName):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.OfferingName);
						break;
					case nameof(RequestTimeSavedPerOffering.TimeSaved):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.TimeSaved);
						break;
					default:
						var availableSortCriteria = string.Join(",", RequestTimeSavedPerOffering.SortableFields);
						throw new OrderByException(string.Format(Resources.NotSupportedOrderByField, field, availableSortCriteria));
				}
			}

			if (!sort.ContainsKey(nameof(RequestTimeSavedPerOffering.OfferingId)))
			{
				builder.Ascending(static stat => stat.OfferingId);
			}
		}

		var sort = query.GetSortDictionary<RequestTimeSavedPerOffering>();

		var requests = Context.Requests
			.AsNoTracking()
			.ApplyQueryFilter(query.Filter)
			.ApplyAuthorizationFilter(authorizationInfo)
			.Where(r => (r.State == Closed || r.State == Complete) && !r.Deleted)
			.Include(r => r.Offering);

		// Groups whose summed TimeSaved is zero or less are removed after aggregation, just as
		// with cost.
		var statsQuery = requests
			.GroupBy(r => new { r.OfferingId, r.OfferingName, r.Offering.Color })
			.Select(grouping => new RequestTimeSavedPerOffering()
			{
				OfferingId = grouping.Key.OfferingId,
				OfferingName = grouping.Key.OfferingName,
				OfferingColor = grouping.Key.Color,
				TimeSaved = grouping.Sum(r => r.TimeSaved)
			})
			.Where(grouping => grouping.TimeSaved > 0)
			.ApplySort(sort);

		if (query.Limit > 0)
		{
			statsQuery = statsQuery.Take(query.Limit);
		}

		// The OfferingId cursor is converted through GetId<Offering> before the lookup compares
		// it.
		var stats = await PaginationService.KeysetPaginateAsync(
			statsQuery,
			builder =>
				BuildKeysetPaginationSort(sort, builder),
			async id =>
				await statsQuery.FirstOrDefaultAsync(rec => rec.OfferingId == GetId<Offering>(id)), query.PageSize);

		return new QueryResult<RequestTimeSavedPerOffering>(stats)
		{
			FirstId = stats.Data.Any() ? stats.Data[0]?.OfferingId : null,
			LastId = stats.Data.Any() ? stats.Data[^1]?.OfferingId : null
		};
	}
	#endregion

	#region Requests per Service
	/// <summary>
	/// Counts visible, non-deleted requests per service, taking the colour from the Services table
	/// and returning one keyset page keyed by ServiceId.
	/// </summary>
	public async Task<QueryResult<RequestCountPerService>> GetRequestCountPerServiceAsync(RequestServiceStatsQuery query, AuthorizationInfo authorizationInfo)
	{
		// Sort columns are ServiceId, ServiceName and RequestCount; ServiceId is appended
		// ascending when not requested.
		static void BuildKeysetPaginationSort(IDictionary<string, SortOrder> sort, KeysetPaginationBuilder<RequestCountPerService> builder)
		{
			foreach (var (field, order) in sort)
			{
				switch (field)
				{
					case nameof(RequestCountPerService.ServiceId):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.ServiceId);
						break;
					case nameof(RequestCountPerService.ServiceName):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.ServiceName);
						break;
					case nameof(RequestCountPerService.RequestCount):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.RequestCount);
						break;
					default:
						var availableSortCriteria = string.Join(",", RequestCountPerService.SortableFields);
						throw new OrderByException(string.Format(Resources.NotSupportedOrderByField, field, availableSortCriteria));
				}
			}

			if (!sort.ContainsKey(nameof(RequestCountPerService.ServiceId)))
			{
				builder.Ascending(static stat => stat.ServiceId);
			}
		}

		var sort = query.GetSortDictionary<RequestCountPerService>();

		var requests = Context.Requests
			.AsNoTracking()
			.ApplyQueryFilter(query.Filter)
			.ApplyAuthorizationFilter(authorizationInfo)
			.Where(r => !r.Deleted);

		// An inner join on ServiceId supplies each service's Color; a request whose ServiceId
		// matches no row in Services is left out of every count.
		var joinedQuery = requests
			.Join(
				Context.Services,
				r => r.ServiceId,
				s => s.Id,
				(request, service) => new
				{
					request.ServiceId,
					request.ServiceName,
					service.Color
				});

		// The key holds the request's ServiceId and ServiceName plus the joined Color, so each
		// distinct combination forms its own row.
		var statsQuery = joinedQuery
			.GroupBy(r => new { r.ServiceId, r.ServiceName, r.Color })
			.Select(grouping => new RequestCountPerService()
			{
				ServiceId = grouping.Key.ServiceId,
				ServiceName = grouping.Key.ServiceName,
				ServiceColor = grouping.Key.Color,
				RequestCount = grouping.Count()
			})
			.ApplySort(sort);

		// A positive Limit keeps the first N sorted service rows; zero or less leaves all rows.
		if (query.Limit > 0)
		{
			statsQuery = statsQuery.Take(query.Limit);
		}

		// The cursor id is converted with GetId<Service> before the lookup compares it with
		// ServiceId.
		var stats = await PaginationService.KeysetPaginateAsync(
			statsQuery,
			builder =>
				BuildKeysetPaginationSort(sort, builder),
			async id =>
				await statsQuery.FirstOrDefaultAsync(rec => rec.ServiceId == GetId<Service>(id)), query.PageSize);

		return new QueryResult<RequestCountPerService>(stats)
		{
			FirstId = stats.Data.Any() ? stats.Data[0]?.ServiceId : null,
			LastId = stats.Data.Any() ? stats.Data[^1]?.ServiceId : null
		};
	}

	/// <summary>
	/// Sums CostSaved per service over completed requests, keeping only services whose total is
	/// positive.
	/// </summary>
	public async Task<QueryResult<RequestCostSavedPerService>> GetRequestCostSavedPerServiceAsync(RequestServiceStatsQuery query, AuthorizationInfo authorizationInfo)
	{
		static void BuildKeysetPaginationSort(IDictionary<string, SortOrder> sort, KeysetPaginationBuilder<RequestCostSavedPerService> builder)
		{
			foreach (var (field, order) in sort)
			{
				switch (field)
				{
					case nameof(RequestCostSavedPerService.ServiceId):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.ServiceId);
						break;
					case nameof(RequestCostSavedPerService.ServiceName):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.ServiceName);
						break;
					case nameof(RequestCostSavedPerService.CostSaved):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.CostSaved);
						break;
					default:
						var availableSortCriteria = string.Join(",", RequestCostSavedPerService.SortableFields);
						throw new OrderByException(string.Format(Resources.NotSupportedOrderByField, field, availableSortCriteria));
				}
			}

			if (!sort.ContainsKey(nameof(RequestCostSavedPerService.ServiceId)))
			{
				builder.Ascending(static stat => stat.ServiceId);
			}
		}

		// Extract sort critieria first
		var sort = query.GetSortDictionary<RequestCostSavedPerService>();

		// Only Closed or Complete requests that are not deleted enter the join.
		var requests = Context.Requests
			.AsNoTracking()
			.ApplyQueryFilter(query.Filter)
			.ApplyAuthorizationFilter(authorizationInfo)
			.Where(r => (r.State == Closed || r.State == Complete) && !r.Deleted);

		// The join again drops requests without a matching service row; the projection carries
		// CostSaved for the later sum.
		var joinedQuery = requests
			.Join(
				Context.Services,
				r => r.ServiceId,
				s => s.Id,
				(request, service) => new
				{
					request.ServiceId,
					request.ServiceName,
					service.Color,
					request.State,
					request.CostSaved
				});

		// The positive-total filter follows the sum, so services whose savings net to zero or less
		// are absent from every page.
		var statsQuery = joinedQuery
			.GroupBy(r => new { r.ServiceId, r.ServiceName, r.Color })
			.Select(grouping => new RequestCostSavedPerService()
			{
				ServiceId = grouping.Key.ServiceId,
				ServiceName = grouping.Key.ServiceName,
				ServiceColor = grouping.Key.Color,
				CostSaved = grouping.Sum(r => r.CostSaved)
			})
			.Where(grouping => grouping.CostSaved > 0)
			.ApplySort(sort);

		if (query.Limit > 0)
		{
			statsQuery = statsQuery.Take(query.Limit);
		}

		// The reference-row lookup goes through the filtered statsQuery, so it finds a cursor
		// service only while its total stays positive.
		var stats = await PaginationService.KeysetPaginateAsync(
			statsQuery,
			builder =>
				BuildKeysetPaginationSort(sort, builder),
			async id =>
				await statsQuery.FirstOrDefaultAsync(rec => rec.ServiceId == GetId<Service>(id)), query.PageSize);

		return new QueryResult<RequestCostSavedPerService>(stats)
		{
			FirstId = stats.Data.Any() ? stats.Data[0]?.ServiceId : null,
			LastId = stats.Data.Any() ? stats.Data[^1]?.ServiceId : null
		};
	}

	/// <summary>
	/// Same flow as the cost-saved per-service method, summing TimeSaved over completed requests
	/// with a matching service.
	/// </summary>
	public async Task<QueryResult<RequestTimeSavedPerService>> GetRequestTimeSavedPerServiceAsync(RequestServiceStatsQuery query, AuthorizationInfo authorizationInfo)
	{
		static void BuildKeysetPaginationSort(IDictionary<string, SortOrder> sort, KeysetPaginationBuilder<RequestTimeSavedPerService> builder)
		{
			foreach (var (field, order) in sort)
			{
				switch (field)
				{
					case nameof(RequestTimeSavedPerService.ServiceId):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.ServiceId);
						break;
					case nameof(RequestTimeSavedPerService.ServiceName):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.ServiceName);
						break;
					case nameof(RequestTimeSavedPerService.TimeSaved):
						RepositoryBase.BuildKeysetPaginationSort(builder, order, static entity => entity.TimeSaved);
						break;
					default:
						var availableSortCriteria = string.Join(",", RequestTimeSavedPerService.SortableFields);
						throw new OrderByException(string.Format(Resources.NotSupportedOrderByField, field, availableSortCriteria));
				}
			}

			if (!sort.ContainsKey(nameof(RequestTimeSavedPerService.ServiceId)))
			{
				builder.Ascending(static stat => stat.ServiceId);
			}
		}

		// Extract sort critieria first
		var sort = query.GetSortDictionary<RequestTimeSavedPerService>();

		var requests = Context.Requests
			.AsNoTracking()
			.ApplyQueryFilter(query.Filter)
			.ApplyAuthorizationFilter(authorizationInfo)
			.Where(r => (r.State == Closed || r.State == Complete) && !r.Deleted);

		var joinedQuery = requests
			.Join(
				Context.Services,
				r => r.ServiceId,
				s => s.Id,
				(request, service) => new
				{
					request.ServiceId,
					request.ServiceName,
					service.Color,
					request.State,
					request.TimeSaved
				});

		// Grouping and the positive-total filter match the cost variant, with TimeSaved as the
		// aggregated value.
		var statsQuery = joinedQuery
			.GroupBy(r => new { r.ServiceId, r.ServiceName, r.Color })
			.Select(grouping => new RequestTimeSavedPerService()
			{
				ServiceId = grouping.Key.ServiceId,
				ServiceName = grouping.Key.ServiceName,
				ServiceColor = grouping.Key.Color,
				TimeSaved = grouping.Sum(r => r.TimeSaved)
			})
			.Where(grouping => grouping.TimeSaved > 0)
			.ApplySort(sort);

		if (query.Limit > 0)
		{
			statsQuery = statsQuery.Take(query.Limit);
		}

		// The ServiceId cursor goes through GetId<Service>, and its reference row comes from the
		// same filtered, sorted query.
		var stats = await PaginationService.KeysetPaginateAsync(
			statsQuery,
			builder =>
				BuildKeysetPaginationSort(sort, builder),
			async id =>
				await statsQuery.FirstOrDefaultAsync(rec => rec.ServiceId == GetId<Service>(id)), query.PageSize);

		// First and last ServiceId of the page become the boundary ids; both stay null when the
		// page is empty.
		return new QueryResult<RequestTimeSavedPerService>(stats)
		{
			FirstId = stats.Data.Any() ? stats.Data[0]?.ServiceId : null,
			LastId = stats.Data.Any() ? stats.Data[^1]?.ServiceId : null
		};
	}
	#endregion
}
