/*
 * Shared fields for trigger creation requests: integration id and type, request state and an
 * active flag. The class is abstract, and subclasses add the scope id.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public abstract class NewIntegrationTriggerResourceBase
    {

        protected NewIntegrationTriggerResourceBase()
        {
        }

        public int IntegrationId { get; set; }

        public IntegrationType IntegrationType { get; set; }

        public string RequestState { get; set; }

        /// <summary>
        /// This default is kept when a request leaves the field out, so new triggers are active
        /// unless the request says otherwise.
        /// </summary>
        public bool Active { get; set; } = true;
    }
}
