namespace Evmeto.AutomationPortal.Api.Resource;

/// <summary>
///     A column from a row returned from a custom query
/// </summary>
public class CustomQueryColumnResource
{
    /// <summary>Gets or sets the column name.</summary>
    public string Name { get; set; }

    /// <summary>Gets or sets the column value.</summary>
    public string Value { get; set; }
}
