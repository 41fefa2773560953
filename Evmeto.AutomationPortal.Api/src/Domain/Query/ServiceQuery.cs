namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a service query, including header (base) and query parameter bindings, pagination, and sorting information.
/// </summary>
public class ServiceQuery : Query
{
	/// <summary>
	/// Defines a filter for the service query
	/// </summary>
	public ServiceFilter? Filter { get; set; }

	/// <summary>
	/// Defines the mobile-active mode of the service query.
	/// </summary>
	public bool MobileActive { get; set; }
}
