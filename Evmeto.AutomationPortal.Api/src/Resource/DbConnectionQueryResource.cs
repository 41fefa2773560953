using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource;

/// <summary>
///     Describes database connections to return
/// </summary>
public class DbConnectionQueryResource : QueryResource
{
    /// <summary>Initializes a new instance of the <see cref="DbConnectionQueryResource"/> class with default sort.</summary>
    public DbConnectionQueryResource()
    {
        // Model binding sets properties after construction, so this default applies only when the
        // request supplies no sort.
        Sort = "Created";
    }

    /// <summary>Gets or sets the filter criteria for database connections.</summary>
    [FromQuery(Name = "filter")]
    public DbConnectionFilterResource Filter { get; set; }
}
