namespace Evmeto.AutomationPortal.Api.Resource;

/// <summary>
///     All the information needed to search
/// </summary>
public class CustomQueryResource
{
    /// <summary>Gets or sets the search text.</summary>
    public string Search { get; set; }

    /// <summary>Gets or sets the sort field.</summary>
    public string Sort { get; set; }

    /// <summary>Gets or sets a value indicating whether the sort order is descending.</summary>
    public bool Descending { get; set; }

    /// <summary>Gets or sets the list of query parameters.</summary>
    public IList<CustomQueryParameterResource> Parameters { get; set; } = new List<CustomQueryParameterResource>();

    /// <summary>Gets or sets the pagination offset.</summary>
    public int? Offset { get; set; } = 0;

    /// <summary>Gets or sets the page size.</summary>
    public int? PageSize { get; set; } = 50;
}
