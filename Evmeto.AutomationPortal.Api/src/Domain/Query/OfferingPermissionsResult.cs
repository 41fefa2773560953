using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Minimal quantity of offering data for rendering on the frontend.
/// </summary>
public class OfferingPermissionsResult : NonPaginatedQueryResult<Offering>
{
}
