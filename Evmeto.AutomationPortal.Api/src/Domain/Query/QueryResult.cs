using EnsureThat;
using MR.AspNetCore.Pagination;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents the result of a query operation, including cursor information and collection data.
/// </summary>
/// <typeparam name="T">The type of the items contained in the collection.</typeparam>
/// <typeparam name="TId">The type of the cursor identifier in the result.</typeparam>
public abstract class QueryResultBase<T, TId>
{
	private readonly KeysetPaginationResult<T> _paginationResult;

	protected QueryResultBase(KeysetPaginationResult<T> paginationResult)
	{
		// Fails at construction when no pagination result is given, so the pass-through properties
		// below never dereference null.
		EnsureArg.IsNotNull(paginationResult, nameof(paginationResult));

		_paginationResult = paginationResult;
	}

    /// <summary>
    /// Gets the immutable collection of items retrieved from the query result.
    /// </summary>
    public IReadOnlyList<T> Items => _paginationResult.Data;
	/// <summary>
	/// Reads TotalCount, the number across all pages, not the number of Items on this page.
	/// </summary>
	public int ItemCount => _paginationResult.TotalCount;
	public int PageSize => _paginationResult.PageSize;
	public bool HasPrevious => _paginationResult.HasPrevious;
	public bool HasNext => _paginationResult.HasNext;
	/// <summary>
	/// Unlike the read-only pass-throughs, the cursor ids have setters and stay at their default
	/// until the caller sets them.
	/// </summary>
	public TId FirstId { get; set; }
	public TId LastId { get; set; }
}

/// <summary>
/// Serves as a collection strongly-typed results, containing resource- and pagination-specific information
/// </summary>
public class QueryResult<T> : QueryResultBase<T, int?>
{
	public QueryResult(KeysetPaginationResult<T> paginationResult) : base(paginationResult)
	{
	}
}
