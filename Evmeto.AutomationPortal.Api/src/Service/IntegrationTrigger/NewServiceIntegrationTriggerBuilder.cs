/*
 * Turns an incoming service trigger resource into a ServiceIntegrationTrigger with AutoMapper and
 * validates it before it is handed on for storage.
 */
using AutoMapper;
using JetBrains.Annotations;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.IntegrationTrigger
{
    public class NewServiceIntegrationTriggerBuilder
    {
        private readonly IMapper _mapper;

        public NewServiceIntegrationTriggerBuilder(IMapper mapper)
        {
            _mapper = mapper;
        }

        [UsedImplicitly]
        public ServiceIntegrationTrigger BuildServiceIntegrationTriggerForCreate(NewServiceIntegrationTriggerResource integrationResource)
        {
            var newIntegration = _mapper.Map<NewServiceIntegrationTriggerResource, ServiceIntegrationTrigger>(integrationResource);
            // Any validation exception propagates to the caller; on success the mapped instance
            // itself is returned, not a copy.
            var validator = new IntegrationTriggerValidator();
            return validator.ValidateNew(newIntegration);
        }
    }
}
