/*
 * Sits between the monitor's polling loop and its repositories. GetRequestEvents fetches history
 * events newer than a cursor, leaving out ids already handled. GetIntegrations flattens the
 * triggers of those events and loads the webhook integrations they reference. AddRequestHistory
 * writes a history row marked as an integration action. Read failures come back as
 * PortalMonitorException with the original error inside, which the polling loop logs before
 * retrying the same window.
 */
using EnsureThat;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Monitor.Domain.Exception;
using Evmeto.AutomationPortal.Monitor.Domain.Repository;
using Evmeto.AutomationPortal.Monitor.Domain.Service;
using Evmeto.AutomationPortal.Monitor.Extensions;
using Evmeto.AutomationPortal.Monitor.Persistence.Repository;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ILogger = Serilog.ILogger;
using Log = Serilog.Log;

namespace Evmeto.AutomationPortal.Monitor.Service
{
    public class RequestEventService : IRequestEventService
    {
        private static readonly ILogger Log = Serilog.Log.ForContext<RequestEventService>();

        private readonly IRequestRepository _requestRepository;
        /// <summary>
        /// Typed as the concrete class rather than an interface, so only an IntegrationRepository
        /// can be supplied here.
        /// </summary>
        private readonly IntegrationRepository _integrationRepository;

        public RequestEventService(IRequestRepository requestRepository, IntegrationRepository integrationRepository)
        {
            EnsureArg.IsNotNull(requestRepository, nameof(requestRepository));
            EnsureArg.IsNotNull(integrationRepository, nameof(integrationRepository));

            _requestRepository = requestRepository;
            _integrationRepository = integrationRepository;
        }

        /// <summary>
        /// Wraps every failure, including cancellation, in PortalMonitorException, so callers see a
        /// logged error rather than a cancellation from this call.
        /// </summary>
        public async Task<IList<RequestEvent>> GetRequestEvents(DateTime createdAfter, IList<int> excludeIds, CancellationToken cancellationToken)
        {
            try
            {
                Log.Information($"Retrieving request history after {createdAfter}...");
                // The cursor and exclusion list are passed through unchanged; this method does no
                // filtering or ordering of its own.
                var result = await _requestRepository.GetRequestHistoryAsync(createdAfter, excludeIds, cancellationToken);
                Log.Information($"Found {result.Count} event record(s).");
                return result;
            }
            catch (Exception ex)
            {
                throw new PortalMonitorException("GetRequestEvents failure.", ex);
            }
        }

        public async Task<Integrations> GetIntegrations(IList<RequestEvent> requestEvents, CancellationToken cancellationToken)
        {
            try
            {
                Log.Information($"Retrieving integrations for {requestEvents.Count} events...");

                // Triggers from all events are flattened; duplicates are kept here and removed by
                // the repository query.
                var triggers = GetTriggers(requestEvents);
                if (triggers.Count == 0)
                {
                    // Avoids a database round trip when no event carries a trigger; the empty
                    // result must still expose a WebhookIntegrations collection for callers
                    // counting it.
                    return new Integrations();
                }

                var result = await _integrationRepository.GetIntegrationsAsync(triggers, cancellationToken);
                // If the repository returned a null WebhookIntegrations, the Count read would
                // throw, and that error would be wrapped like any other.
                Log.Information($"Found {result.WebhookIntegrations.Count} webhook integration(s).");
                return result;
            }
            catch (Exception ex)
            {
                throw new PortalMonitorException("GetIntegrations failure.", ex);
            }
        }

        /// <summary>
        /// Triggers are kept in event order and then in each event's own order. An event whose
        /// EventIntegrationTriggers is null makes AddRange throw ArgumentNullException, which
        /// GetIntegrations wraps as a failure.
        /// </summary>
        private static List<EventIntegrationTrigger> GetTriggers(IList<RequestEvent> requestEvents)
        {
            var triggers = new List<EventIntegrationTrigger>();
            foreach (var re in requestEvents)
            {
                triggers.AddRange(re.EventIntegrationTriggers);
            }

            return triggers;
        }

        /// <summary>
        /// Only DbUpdateException is wrapped; other errors propagate unchanged.
        /// </summary>
        public async Task AddRequestHistory(int requestId, string requestState, string action, string? description = null)
        {
            try
            {
                // Created is stamped in UTC here, not passed in. Description goes through the
                // Truncate extension with a limit of 512. User is a fixed label, and ActionType
                // marks the row as written by an integration.
                var entity = new RequestHistory
                {
                    Created = DateTime.UtcNow,
                    Description = description.Truncate(512),
                    RequestId = requestId,
                    RequestState = requestState,
                    User = "Evmeto Automation Monitor",
                    Action = action,
                    ActionType = ActionType.Integration
                };
                // No cancellation token reaches this write, so it cannot be cancelled from this
                // method.
                await _requestRepository.AddHistoryAsync(entity);
            }
            catch (DbUpdateException e)
            {
                throw new PortalMonitorException("AddRequestHistory failure.", e);
            }
        }
    }
}
