namespace Evmeto.AutomationPortal.Api.Resource;

/// <summary>
///     A named parameter of a custom query
/// </summary>
public class CustomQueryParameterResource
{
    /// <summary>Gets or sets the parameter name.</summary>
    public string Name { get; set; }

    /// <summary>Gets or sets the parameter value.</summary>
    public string Value { get; set; }

    /// <summary>Initializes a new instance of the <see cref="CustomQueryParameterResource" /> class.</summary>
    public CustomQueryParameterResource()
    {
    }
}
