/*
 * Common fields of the scoped integration trigger resources: trigger id, integration id and type,
 * a request state string and an active flag. Subclasses add the id of the item that owns the
 * trigger.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public abstract class IntegrationTriggerResourceBase
    {

        protected IntegrationTriggerResourceBase()
        {
        }

        public int Id { get; set; }

        public int IntegrationId { get; set; }

        public IntegrationType IntegrationType { get; set; }

        public string RequestState { get; set; }

        public bool Active { get; set; }
    }
}
