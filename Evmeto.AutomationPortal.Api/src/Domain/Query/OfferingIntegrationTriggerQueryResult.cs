using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents the result of an offering integration trigger query, containing a collection of integration triggers.
/// </summary>
public class OfferingIntegrationTriggerQueryResult : NonPaginatedQueryResult<OfferingIntegrationTrigger>
{
}
