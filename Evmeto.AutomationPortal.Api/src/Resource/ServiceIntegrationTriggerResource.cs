/*
 * Integration trigger tied to a service: the shared trigger fields plus the service id.
 */
using AutoMapper;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ServiceIntegrationTriggerResource : IntegrationTriggerResourceBase
    {
        public int ServiceId { get; set; }
    }
}
