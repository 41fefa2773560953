using AutoMapper;
using Evmeto.AutomationPortal.Api.Helpers;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class OfferingIntegrationTriggerResource : IntegrationTriggerBase
    {
        /// <summary>
        /// Owning offering id, the value the offeringId filter matches.
        /// </summary>
        public int OfferingId { get; set; }
    }
}
