/*
 * Loads the webhook integrations that a batch of event triggers points to. The trigger list is
 * reduced in memory to distinct webhook integration ids. Those ids drive one read-only query whose
 * result is stored in a new Integrations object. Only that object's WebhookIntegrations member is
 * set here.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Evmeto.AutomationPortal.Monitor.Domain.Repository;
using Evmeto.AutomationPortal.Monitor.Domain.Service;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Monitor.Persistence.Repository
{
    public class IntegrationRepository : RepositoryBase, IIntegrationRepository
    {
        public IntegrationRepository(AppDbContext context) : base(context)
        {
        }

        public async Task<Integrations> GetIntegrationsAsync(IList<EventIntegrationTrigger> triggers, CancellationToken cancellationToken)
        {
            var result = new Integrations();

            // Only WebHook triggers count; Distinct keeps duplicate triggers from inflating the IN
            // list. Each trigger must have IntegrationTrigger loaded or this throws.
            var webhookIntegrationIds =
                triggers
                    .Where(t => t.IntegrationTrigger.IntegrationType == IntegrationType.Webhook)
                    .Select(t => t.IntegrationTrigger.IntegrationId)
                    .Distinct();

            // Headers are filtered inside the Include, so deleted headers are left out while their
            // integration is still returned. AsNoTracking keeps these rows out of the change
            // tracker of the context shared with the other repositories. If the id list is empty,
            // the result is an empty list.
            result.WebhookIntegrations = await Context.WebhookIntegrations
                .AsNoTracking()
                .Include(i => i.WebhookIntegrationHeaders.Where(h => h.Deleted == false))
                .Where(i => webhookIntegrationIds.Contains(i.Id))
                .ToListAsync(cancellationToken);

            return result;
        }
    }
}
