/*
 * Integration trigger tied to an offering: the shared trigger fields plus the offering id.
 */
using AutoMapper;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class OfferingIntegrationTriggerResource : IntegrationTriggerResourceBase
    {
        public int OfferingId { get; set; }
    }
}
