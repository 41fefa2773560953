using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Minimal quantity of wiki item data for rendering on the frontend.
/// </summary>
public class WikiItemPermissionsResult : NonPaginatedQueryResult<WikiItem>
{
}
