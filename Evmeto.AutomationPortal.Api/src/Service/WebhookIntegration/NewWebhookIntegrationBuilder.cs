/*
 * Turns a create request into a new webhook integration entity. AutoMapper builds the entity from
 * the resource, then the code stamps the creation and update times and sets the owner to the user
 * name from the permission service. Each mapped header gets its own timestamps, and the whole
 * entity then goes through WebhookIntegrationValidator.ValidateNew, whose result is returned.
 */
using System;
using AutoMapper;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.WebhookIntegration
{
    public class NewWebhookIntegrationBuilder
    {
        private readonly IMapper _mapper;
        private readonly IPermissionSvc _permissionSvc;

        public NewWebhookIntegrationBuilder(IPermissionSvc permissionSvc, IMapper mapper)
        {
            _mapper = mapper;
            _permissionSvc = permissionSvc;
        }

        public Common.Domain.Model.WebhookIntegration BuildWebhookIntegrationForCreate(
            NewWebhookIntegrationResource integrationResource)
        {
            Common.Domain.Model.WebhookIntegration webhookIntegration =
                _mapper.Map<NewWebhookIntegrationResource, Common.Domain.Model.WebhookIntegration>(
                    integrationResource);

            // Updated copies Created rather than calling UtcNow again, so a new record starts with
            // two equal times.
            webhookIntegration.Created = DateTime.UtcNow;
            webhookIntegration.Updated = webhookIntegration.Created;
            webhookIntegration.Owner = this._permissionSvc.GetUserName();

            // The mapped header collection can be null when the request carries no headers, so the
            // loop is skipped.
            if (webhookIntegration.WebhookIntegrationHeaders != null)
            {
                foreach (WebhookIntegrationHeader header in webhookIntegration.WebhookIntegrationHeaders)
                {
                    // Each header reads the clock on its own, so its times can be a little later
                    // than the integration's Created.
                    header.Created = DateTime.UtcNow;
                    header.Updated = header.Created;
                }
            }

            WebhookIntegrationValidator webhookIntegrationValidator = new WebhookIntegrationValidator();
            webhookIntegration = webhookIntegrationValidator.ValidateNew(webhookIntegration);

            return webhookIntegration;
        }
    }
}
