/*
 * Contract that queues integration tasks, each paired with its request event, together with the
 * Integrations they need and a cancellation token.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Monitor.Domain.Service
{
    public interface IIntegrationTaskQueue
    {
        void QueueIntegrationTasks(IList<(IntegrationTask integrationTask, RequestEvent requestEvent)> integrationTasks, Integrations integrations, CancellationToken cancellationToken);
    }
}
