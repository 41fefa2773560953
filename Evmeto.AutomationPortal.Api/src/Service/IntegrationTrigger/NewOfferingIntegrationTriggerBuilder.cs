/*
 * Turns an incoming offering trigger resource into an OfferingIntegrationTrigger with AutoMapper
 * and validates it before it is handed on for storage.
 */
using AutoMapper;
using JetBrains.Annotations;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.IntegrationTrigger
{
    public class NewOfferingIntegrationTriggerBuilder
    {
        private readonly IMapper _mapper;

        public NewOfferingIntegrationTriggerBuilder(IMapper mapper)
        {
            _mapper = mapper;
        }

        [UsedImplicitly]
        public OfferingIntegrationTrigger BuildOfferingIntegrationTriggerForCreate(NewOfferingIntegrationTriggerResource integrationResource)
        {
            var newIntegration = _mapper.Map<NewOfferingIntegrationTriggerResource, OfferingIntegrationTrigger>(integrationResource);
            // Any validation exception propagates to the caller; on success the mapped instance
            // itself is returned, not a copy.
            var validator = new IntegrationTriggerValidator();
            return validator.ValidateNew(newIntegration);
        }
    }
}
