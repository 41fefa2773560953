/*
 * Shared query-string filters for integration triggers, each bound from its own key. The class is
 * abstract with a protected constructor, so it is used only through subclasses. The folder,
 * offering and service filters each add a scope id filter, and the root filter adds nothing.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public abstract class IntegrationTriggerFilterResourceBase
    {
        protected IntegrationTriggerFilterResourceBase()
        {
        }

        [FromQuery(Name = "id")]
        public IdFilter Id { get; set; }

        [FromQuery(Name = "integrationId")]
        public IdFilter IntegrationId { get; set; }

        [FromQuery(Name = "integrationType")]
        public IntegrationTypeFilter IntegrationType { get; set; }

        [FromQuery(Name = "requestState")]
        public StringFilter RequestState { get; set; }

        [FromQuery(Name = "active")]
        public BoolFilter Active { get; set; }
    }
}
