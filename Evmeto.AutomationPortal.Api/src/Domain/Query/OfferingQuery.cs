namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a query used to build and execute searches for offering entities, providing a structured container for query parameters specific to offerings.
/// </summary>
/// <remarks>Use this class to specify query-related information for retrieving offering data. It encapsulates
/// both the search criteria and filter conditions applicable to offering retrieval operations.</remarks>
public class OfferingQuery : Query
{
	/// <summary>
	/// Null when the client sends no filter parameters; paging and sort fields come from Query.
	/// </summary>
	public OfferingFilter? Filter { get; set; }
}
