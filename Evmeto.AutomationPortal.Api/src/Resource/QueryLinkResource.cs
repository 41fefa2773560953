namespace Evmeto.AutomationPortal.Api.Resource;

/// <summary>
///     Represents a reference to a database query by ID and name.
///     Used when returning query information as part of a larger object (e.g. database connection).
/// </summary>
public class QueryLinkResource
{
    /// <summary>Gets or sets the database query ID.</summary>
    public int Id { get; set; }

    /// <summary>Gets or sets the database query name.</summary>
    public string Name { get; set; }
}
