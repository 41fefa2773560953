/*
 * Builds a new header for an integration that already exists. AutoMapper maps the request
 * resource, then the code ties the header to the given integration id and stamps its times.
 * WebhookIntegrationHeaderValidator.ValidateNew then checks that name and value are present and
 * within the maximum length, and returns the same instance.
 */
using System;
using AutoMapper;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.WebhookIntegration
{
    public class NewWebhookIntegrationHeaderBuilder
    {
        private readonly IMapper _mapper;

        public NewWebhookIntegrationHeaderBuilder(IMapper mapper)
        {
            _mapper = mapper;
        }

        public WebhookIntegrationHeader BuildNewHeaderForIntegrationUpdate(int integrationId,
            NewOrUpdateWebhookIntegrationHeaderResource headerResource)
        {
            WebhookIntegrationHeader webhookIntegrationHeader =
                _mapper.Map<NewOrUpdateWebhookIntegrationHeaderResource, WebhookIntegrationHeader>(
                    headerResource);

            // The parent id comes from the argument, so it overrides anything the mapping produced
            // for this property.
            webhookIntegrationHeader.WebhookIntegrationId = integrationId;
            webhookIntegrationHeader.Created = DateTime.UtcNow;
            webhookIntegrationHeader.Updated = webhookIntegrationHeader.Created;

            WebhookIntegrationHeaderValidator webhookIntegrationHeaderValidator = new WebhookIntegrationHeaderValidator();
            webhookIntegrationHeader = webhookIntegrationHeaderValidator.ValidateNew(webhookIntegrationHeader);

            return webhookIntegrationHeader;
        }
    }
}
