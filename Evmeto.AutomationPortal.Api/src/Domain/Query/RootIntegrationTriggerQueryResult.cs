using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Contains root integration triggers, ineligible for pagination.
/// </summary>
public class RootIntegrationTriggerQueryResult : NonPaginatedQueryResult<RootIntegrationTrigger>
{
}
