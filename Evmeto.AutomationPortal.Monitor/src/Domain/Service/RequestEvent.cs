/*
 * Describes one request history event with its offering, service and four levels of integration
 * triggers, and picks which of those triggers fire for it. The chosen list is computed on the
 * first read of EventIntegrationTriggers and cached for the object's lifetime, so trigger lists or
 * a RequestState changed after that first read are not reflected.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Monitor.Domain.Service
{
    public class RequestEvent
    {
        /// <summary>
        /// Null until the first read of EventIntegrationTriggers; an empty result is cached too,
        /// since it is a non-null array.
        /// </summary>
        private IList<EventIntegrationTrigger> _priorityTriggers;

        public required int RequestHistoryId { get; set; }
        public required string Action { get; set; }
        public required DateTime Created { get; set; }
        public required int RequestId { get; set; }
        public required string RequestData { get; set; }
        public required string RequestState { get; set; }
        public string RequestTag { get; set; }
        public required int OfferingId { get; set; }
        public required string OfferingName { get; set; }
        public required int ServiceId { get; set; }
        public required string ServiceName { get; set; }
        public required IList<IntegrationTriggerBase> OfferingIntegrationTriggers { get; set; }
        public required IList<IntegrationTriggerBase> FolderIntegrationTriggers { get; set; }
        public required IList<IntegrationTriggerBase> ServiceIntegrationTriggers { get; set; }
        public required IList<IntegrationTriggerBase> RootIntegrationTriggers { get; set; }

        public IList<EventIntegrationTrigger> EventIntegrationTriggers
        {
            get { return _priorityTriggers ??= GetPriorityTriggers(this); }
        }

        /// <summary>
        /// Checks the levels in fixed order offering, folder, service, root and returns the first
        /// level that has any trigger whose RequestState equals the event's, wrapping each in an
        /// EventIntegrationTrigger bound to this event; lower levels are never merged in. For
        /// example, with no offering match and two folder triggers for the event's state, both
        /// folder triggers are returned and the service and root lists are not read.
        /// </summary>
        private static IList<EventIntegrationTrigger> GetPriorityTriggers(RequestEvent requestEvent)
        {
            var offeringTriggers = requestEvent.OfferingIntegrationTriggers.Where(t =>
                t.RequestState == requestEvent.RequestState).ToList();

            if (offeringTriggers.Count > 0)
            {
                return offeringTriggers.Select(t =>
                        new EventIntegrationTrigger(t, requestEvent))
                    .ToList();
            }

            var folderTriggers = requestEvent.FolderIntegrationTriggers.Where(t =>
                t.RequestState == requestEvent.RequestState).ToList();

            if (folderTriggers.Count > 0)
            {
                return folderTriggers.Select(t =>
                        new EventIntegrationTrigger(t, requestEvent))
                    .ToList();
            }

            var serviceTriggers = requestEvent.ServiceIntegrationTriggers.Where(t =>
                t.RequestState == requestEvent.RequestState).ToList();

            if (serviceTriggers.Count > 0)
            {
                return serviceTriggers.Select(t =>
                        new EventIntegrationTrigger(t, requestEvent))
                    .ToList();
            }

            var rootTriggers = requestEvent.RootIntegrationTriggers.Where(t =>
                t.RequestState == requestEvent.RequestState).ToList();

            if (rootTriggers.Count > 0)
            {
                return rootTriggers.Select(t =>
                        new EventIntegrationTrigger(t, requestEvent))
                    .ToList();
            }

            // Shared read-only empty array, so a caller that tries to add to the returned list
            // gets an exception.
            return Array.Empty<EventIntegrationTrigger>();
        }
    }
}
