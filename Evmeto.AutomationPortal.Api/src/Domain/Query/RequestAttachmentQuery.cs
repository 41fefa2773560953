namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a request attachment query, including header (base) and query bindings, sorting, and a custom limit.
/// </summary>
public class RequestAttachmentQuery : LimitedQuery
{
	/// <summary>
	/// Sorted and capped by Limit but not keyset-paged.
	/// </summary>
	public RequestAttachmentFilter? Filter { get; set; }
}
