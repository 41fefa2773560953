/*
 * Root-level integration trigger: exactly the shared fields, with no owner id.
 */
using AutoMapper;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RootIntegrationTriggerResource : IntegrationTriggerResourceBase
    {
    }
}
