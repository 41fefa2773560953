/*
 * Turns request history rows chosen by a caller's filter into flat RequestEvent objects.
 * GetRequestHistoryAsync first reads the root triggers, then the filtered histories with their
 * related rows, and maps each history to one event. Triggers turns each trigger collection, which
 * may be missing, into a list.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Monitor.Domain.Service;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Monitor.Persistence.Repository
{
    public partial class RequestRepository
    {
        /// <summary>
        /// Reads the matching history as events ordered by Created: history, its request, the
        /// request's offering, the offering's parent folder and its service, each with its active
        /// triggers, plus the active root triggers.
        /// </summary>
        private async Task<List<RequestEvent>> GetRequestHistoryAsync(Expression<Func<RequestHistory, bool>> filter, CancellationToken cancellationToken)
        {
            // Root triggers belong to no history row, so they are read once. Each event then gets
            // its own list copy of the same trigger objects.
            var rootTriggers = await Context.RootIntegrationTriggers
                .AsNoTracking()
                .Where(t => t.Active)
                .ToListAsync(cancellationToken);

            // AsNoTracking loads read-only entities. AsSplitQuery sends each included collection
            // as its own SQL query, so the three trigger collections do not multiply each other's
            // rows in one join. ThenBy Id gives rows with the same Created time a fixed order.
            var histories = await Context.RequestHistories
                .AsNoTracking()
                .Where(filter)
                .Include(rh => rh.Request).ThenInclude(r => r.Offering).ThenInclude(o => o.IntegrationTriggers.Where(t => t.Active))
                .Include(rh => rh.Request).ThenInclude(r => r.Offering).ThenInclude(o => o.Parent).ThenInclude(p => p.IntegrationTriggers.Where(t => t.Active))
                .Include(rh => rh.Request).ThenInclude(r => r.Offering).ThenInclude(o => o.Service).ThenInclude(s => s.IntegrationTriggers.Where(t => t.Active))
                .OrderBy(rh => rh.Created)
                .ThenBy(rh => rh.Id)
                .AsSplitQuery()
                .ToListAsync(cancellationToken);

            // A name stored on the request wins, and the loaded entity's name is used only when it
            // is null. For example, a request whose OfferingName is null and whose offering is
            // named X gets OfferingName X. A request without an offering gets empty trigger lists
            // at the offering, folder and service levels.
            return histories.Select(rh => new RequestEvent
            {
                RequestHistoryId = rh.Id,
                Action = rh.Action,
                Created = rh.Created,
                RequestId = rh.RequestId,
                RequestData = rh.Request.Data,
                RequestState = rh.RequestState,
                RequestTag = rh.Request.Tag,
                OfferingId = rh.Request.OfferingId,
                OfferingName = rh.Request.OfferingName ?? rh.Request.Offering?.Name,
                ServiceId = rh.Request.ServiceId,
                ServiceName = rh.Request.ServiceName ?? rh.Request.Offering?.Service?.Name,
                OfferingIntegrationTriggers = Triggers(rh.Request.Offering?.IntegrationTriggers),
                FolderIntegrationTriggers = Triggers(rh.Request.Offering?.Parent?.IntegrationTriggers),
                ServiceIntegrationTriggers = Triggers(rh.Request.Offering?.Service?.IntegrationTriggers),
                RootIntegrationTriggers = Triggers(rootTriggers)
            }).ToList();
        }

        /// <summary>
        /// A null collection, from a missing offering, parent or service, gives an empty list
        /// instead of null. A non-null collection is copied into a new list.
        /// </summary>
        private static IList<IntegrationTriggerBase> Triggers(IEnumerable<IntegrationTriggerBase>? triggers) =>
            triggers?.ToList() ?? [];
    }
}
