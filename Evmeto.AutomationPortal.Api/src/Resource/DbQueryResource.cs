using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource;

/// <summary>
///     Describes the properties of a database query object
/// </summary>
public class DbQueryResource : ObjectResourceBase
{
    /// <summary>Gets or sets the SQL command text.</summary>
    public string CommandText { get; set; }

    /// <summary>Gets or sets the SQL command type.</summary>
    public SqlCommandType CommandType { get; set; }

    /// <summary>Gets or sets the database connection for this query.</summary>
    public DbConnectionResource Connection { get; set; }

    /// <summary>Gets or sets the database connection ID.</summary>
    public int ConnectionId { get; set; }

    /// <summary>Gets or sets a value indicating whether the database query has been deleted.</summary>
    public bool Deleted { get; set; }

    /// <summary>Gets or sets the database query description.</summary>
    public string Description { get; set; }

    /// <summary>Gets or sets the database query name.</summary>
    public string Name { get; set; }

    /// <summary>Gets or sets the owner of the database query.</summary>
    public string Owner { get; set; }

    /// <summary>Gets or sets a value indicating whether this query is in use.</summary>
    public bool InUse { get; set; }

    /// <summary>Gets or sets the query outputs (columns returned by the query).</summary>
    public ICollection<QueryOutputResource> QueryOutputs { get; set; }

    /// <summary>Gets or sets the query parameters.</summary>
    public ICollection<QueryParameterResource> QueryParameters { get; set; }

    /// <summary>Gets or sets the field parameters.</summary>
    public ICollection<QueryFieldParameterResource> FieldParameters { get; set; }

    /// <summary>Gets or sets the offering links that use this query.</summary>
    public ICollection<OfferingLinkResource> OfferingLinks { get; set; }
}
