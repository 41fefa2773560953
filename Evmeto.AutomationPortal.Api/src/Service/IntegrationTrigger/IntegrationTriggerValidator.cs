/*
 * Checks a newly built integration trigger before it is stored. One ValidateNew overload per
 * trigger type funnels into a shared routine. That routine checks IntegrationId through the
 * inherited integer helper and RequestState against a fixed list, then hands the same instance
 * back. The state list is static and the class holds no other state, so callers can create a fresh
 * validator per use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnsureThat;
using JetBrains.Annotations;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.IntegrationTrigger
{
    public class IntegrationTriggerValidator : ValidatorBase
    {
        /// <summary>
        /// Matched case-insensitively; the order here is also the order shown in the rejection
        /// message.
        /// </summary>
        private static readonly ICollection<string> ValidStates = new List<string> { "New", "Pending Approval", "Approved" };

        [UsedImplicitly]
        public RootIntegrationTrigger ValidateNew(RootIntegrationTrigger rootIntegrationTrigger)
        {
            // The cast cannot fail because the shared routine returns the object it was given.
            return (RootIntegrationTrigger)ValidateNewIntegrationTriggerBase(rootIntegrationTrigger);
        }

        [UsedImplicitly]
        public ServiceIntegrationTrigger ValidateNew(ServiceIntegrationTrigger serviceIntegrationTrigger)
        {
            return (ServiceIntegrationTrigger)ValidateNewIntegrationTriggerBase(serviceIntegrationTrigger);
        }

        [UsedImplicitly]
        public OfferingIntegrationTrigger ValidateNew(OfferingIntegrationTrigger offeringIntegrationTrigger)
        {
            return (OfferingIntegrationTrigger)ValidateNewIntegrationTriggerBase(offeringIntegrationTrigger);
        }

        private IntegrationTriggerBase ValidateNewIntegrationTriggerBase(IntegrationTriggerBase trigger)
        {
            EnsureArg.IsNotNull(trigger, nameof(trigger));
            
            ValidateIntegrationId(trigger.IntegrationId);
            ValidateRequestState(trigger.RequestState);

            return trigger;
        }

        [UsedImplicitly]
        public int ValidateIntegrationId(int integrationId)
        {
            return ValidateIntFieldGtZero("IntegrationId", integrationId);
        }

        [UsedImplicitly]
        public string ValidateRequestState(string state)
        {
            // A null or misspelled state fails here; 'approved' passes and is returned as
            // supplied, not changed to 'Approved'.
            if (ValidStates.Contains(state, StringComparer.OrdinalIgnoreCase))
            {
                return state;
            }

            // Produces 'New,Pending Approval,Approved', with no spaces after the commas.
            var stateString = string.Join(",", ValidStates);
            throw new PortalApiException(string.Format(Resources.IntegrationTriggerRequestStateNotPermitted, state, stateString));
        }
    }
}
