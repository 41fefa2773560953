/*
 * Unpaginated result that holds service integration triggers in its inherited Items list.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

public class ServiceIntegrationTriggerQueryResult : NonPaginatedQueryResult<ServiceIntegrationTrigger>
{
}
