using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource;

/// <summary>
///     All the information needed to search stored procedures
/// </summary>
public class DbStoredProcedureQueryResource
{
    /// <summary>Gets or sets the pagination offset.</summary>
    [FromQuery(Name = "offset")]
    public int? Offset { get; set; } = 0;

    /// <summary>Gets or sets the page size.</summary>
    [FromQuery(Name = "page.size")]
    public int? PageSize { get; set; } = 50;
}
