/*
 * Root trigger filter: only the shared trigger filters, with no scope id filter.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RootIntegrationTriggerFilterResource : IntegrationTriggerFilterResourceBase
    {
    }
}
