using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents the result of a search, containing the matching search items.
/// </summary>
public class SearchResult : NonPaginatedQueryResult<SearchItem>
{
}
