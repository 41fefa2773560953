namespace Evmeto.AutomationPortal.Api.Resource;

/// <summary>
///     Describes the requested delete operation
/// </summary>
public class DeleteResource
{
    /// <summary>Gets or sets a value indicating whether the item should be hard-deleted (purged).</summary>
    public bool Purge { get; set; }
}
