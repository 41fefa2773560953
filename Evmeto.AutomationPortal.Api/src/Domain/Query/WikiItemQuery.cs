namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a query used to build and execute searches for wiki item entities, providing a structured container for query parameters specific to wiki items.
/// </summary>
/// <remarks>Use this class to specify query-related information for retrieving wiki item data. It encapsulates
/// both the search criteria and filter conditions applicable to wiki item retrieval operations.</remarks>
public class WikiItemQuery : Query
{
    /// <summary>
    /// Null when the client sends no filter parameters; paging and sort come from Query.
    /// </summary>
    public WikiItemFilter? Filter { get; set; }
}
