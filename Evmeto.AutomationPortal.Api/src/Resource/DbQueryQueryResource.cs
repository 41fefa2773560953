using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource;

/// <summary>
///     Describes database queries to return
/// </summary>
public class DbQueryQueryResource : QueryResource
{
    /// <summary>Initializes a new instance of the <see cref="DbQueryQueryResource"/> class with default sort.</summary>
    public DbQueryQueryResource()
    {
        // Applies only when the request gives no sort, because a bound value replaces it after
        // construction.
        Sort = "Created";
    }

    /// <summary>Gets or sets the filter criteria for database queries.</summary>
    [FromQuery(Name = "filter")]
    public DbQueryFilterResource Filter { get; set; }
}
