using Microsoft.AspNetCore.Mvc;

using Evmeto.AutomationPortal.Api.Domain.Query;

namespace Evmeto.AutomationPortal.Api.Resource;

/// <summary>
///     Describes how to filter <see cref="DbQueryResource" /> objects
/// </summary>
public class DbQueryFilterResource : ObjectFilterResourceBase
{
    /// <summary>Gets or sets the filter on connection ID.</summary>
    [FromQuery(Name = "connectionid")]
    public IdFilter ConnectionId { get; set; }

    /// <summary>Gets or sets the filter on description.</summary>
    [FromQuery(Name = "description")]
    public StringFilter Description { get; set; }

    /// <summary>Gets or sets the filter on name.</summary>
    [FromQuery(Name = "name")]
    public StringFilter Name { get; set; }

    /// <summary>Gets or sets the filter on owner.</summary>
    [FromQuery(Name = "owner")]
    public StringFilter Owner { get; set; }
}
