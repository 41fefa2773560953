/*
 * Request to create a root-level trigger. It has no scope id, so it adds nothing to the base.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewRootIntegrationTriggerResource : NewIntegrationTriggerResourceBase
    {
    }
}
