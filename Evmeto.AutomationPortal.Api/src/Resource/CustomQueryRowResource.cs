namespace Evmeto.AutomationPortal.Api.Resource;

/// <summary>
///     Describes a row returned from a custom query
/// </summary>
public class CustomQueryRowResource
{
    /// <summary>Gets or sets the columns in this row.</summary>
    public ICollection<CustomQueryColumnResource> Columns { get; set; }
}
