namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Serves as a base for queries that involve sorting, limiting, and cursor-based pagination.
/// </summary>
public abstract class QueryBase<TId> : LimitedQuery
{
	/// <summary>
	/// BeforeId and AfterId are keyset cursors of type TId; nullable so a request may carry
	/// neither.
	/// </summary>
	public int? PageSize { get; set; }
	public bool? FirstPage { get; set; }
	public TId? BeforeId { get; set; }
	public TId? AfterId { get; set; }
	public bool? LastPage { get; set; }
}
