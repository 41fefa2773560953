/*
 * Contract that enqueues tasks for events into a supplied queue, updates a task's status and
 * detail by id, and cleans up tasks by age in days.
 */
namespace Evmeto.AutomationPortal.Monitor.Domain.Service
{
    public interface IIntegrationTaskService
    {
        void EnqueueIntegrationTasks(IIntegrationTaskQueue integrationTaskQueue, IList<RequestEvent> events,
            Integrations integrations, CancellationToken cancellationToken);
        Task UpdateIntegrationTask(int integrationTaskId, string integrationStatus, string integrationStatusDetail);
        Task CleanupIntegrationTasks(int maxAgeDays);
    }
}
