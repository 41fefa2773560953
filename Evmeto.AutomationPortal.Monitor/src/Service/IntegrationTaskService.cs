using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EnsureThat;
using Serilog;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Monitor.Domain.Exception;
using Evmeto.AutomationPortal.Monitor.Domain.Repository;
using Evmeto.AutomationPortal.Monitor.Extensions;
using Evmeto.AutomationPortal.Monitor.Domain.Service;
using Evmeto.AutomationPortal.Monitor.Persistence.Repository;

namespace Evmeto.AutomationPortal.Monitor.Service;

/// <summary>
///     Provides methods to manage integration tasks.
/// </summary>
public class IntegrationTaskService : IIntegrationTaskService
{
    private static readonly ILogger Log = Serilog.Log.ForContext<IntegrationTaskService>();

    private readonly IConfiguration _configuration;

    private readonly IIntegrationTaskRepository _integrationTaskRepository;

    /// <summary>
    ///     This constructor initializes an instance of the <see cref="IntegrationTaskService" /> class.
    /// </summary>
    /// <param name="configuration">The IConfiguration instance.</param>
    /// <param name="integrationTaskRepository">The IntegrationTaskRepository instance.</param>
    public IntegrationTaskService(
        IConfiguration configuration,
        IIntegrationTaskRepository integrationTaskRepository)
    {
        EnsureArg.IsNotNull(configuration, nameof(configuration));
        EnsureArg.IsNotNull(integrationTaskRepository, nameof(integrationTaskRepository));

        _configuration = configuration;
        _integrationTaskRepository = integrationTaskRepository;
    }

    /// <summary>
    ///     This method enqueues a list of integration tasks to the integration task queue.
    /// </summary>
    /// <param name="integrationTaskQueue">An IIntegrationTaskQueue instance representing the integration task queue to which the integration tasks are enqueued.</param>
    /// <param name="requestEvents">An IList of RequestEvent instances representing the request events for which the integration tasks are going to be enqueued.</param>
    /// <param name="integrations">An Integrations instance containing the integrations to be processed for each event message in the request event queue.</param>
    /// <param name="cancellationToken">
    ///     A cancellationToken for gracefully stopping a task.
    /// </param>
    public void EnqueueIntegrationTasks(IIntegrationTaskQueue integrationTaskQueue, IList<RequestEvent> requestEvents, Integrations integrations, CancellationToken cancellationToken)
    {
        EnsureArg.IsNotNull(integrationTaskQueue, nameof(integrationTaskQueue));
        EnsureArg.IsNotNull(requestEvents, nameof(requestEvents));
        EnsureArg.IsNotNull(integrations, nameof(integrations));

        if (cancellationToken.IsCancellationRequested)
            return;

        //To avoid the possibility of multiple events updating an integration simultaneously, group the request events by their RequestId.
        //All events for a given request are ensured to be processed sequentially so that integrations are updated in the order they occurred.
        IEnumerable<IGrouping<int, RequestEvent>> eventsPerRequest = requestEvents
            .GroupBy(ev => ev.RequestId);

        foreach (IGrouping<int, RequestEvent> individualGroup in eventsPerRequest)
        {
            int eventCount = individualGroup.Count();
            switch (eventCount)
            {
                // GroupBy never yields an empty group, so this case is only a guard.
                case 0:
                    continue;
                // A lone event cannot race another event for the same request, so each of its
                // integrations may run on its own thread.
                case 1:
                    EnqueueConcurrent(integrationTaskQueue, individualGroup, integrations, cancellationToken);

                    break;
                default:
                    // Several events for one request go into a single queued batch so they are
                    // handled one after another on one thread.
                    EnqueueSequential(integrationTaskQueue, individualGroup, integrations, cancellationToken);

                    break;
            }
        }
    }

    /// <summary>
    ///     This method updates an integration task.
    /// </summary>
    /// <param name="integrationTaskId">An int representing the id of the integration task to update.</param>
    /// <param name="integrationStatus">A string representing the current status of the integration task.</param>
    /// <param name="integrationStatusDetail">A string representing the detail message regarding the current state of the integration task.</param>
    public async Task UpdateIntegrationTask(int integrationTaskId, string integrationStatus, string integrationStatusDetail)
    {
        EnsureArg.IsGt(integrationTaskId, 0, nameof(integrationTaskId));
        EnsureArg.IsNotNull(integrationStatus, nameof(integrationStatus));

        IntegrationTask integrationTask = await GetIntegrationTask(integrationTaskId);

        UpdateIntegrationTask(integrationTask, integrationStatus, integrationStatusDetail);
    }

    private async Task<IntegrationTask> GetIntegrationTask(int integrationTaskId)
    {
        try
        {
            Result<IntegrationTask> result = await _integrationTaskRepository.GetAsync(integrationTaskId);

            return result.Resource;
        }
        catch (Exception ex)
        {
            throw new PortalMonitorException("GetIntegrationTask failure.", ex);
        }
    }

    private void UpdateIntegrationTask(IntegrationTask integrationTask, string integrationStatus, string integrationStatusDetail)
    {
        try
        {
            // Tasks recorded under another machine's name are skipped silently, so an instance
            // only writes status for items it created.
            if (!integrationTask.Owner.Equals(ComputerName, StringComparison.OrdinalIgnoreCase))
                return;

            integrationTask.Updated = DateTime.UtcNow;
            integrationTask.IntegrationStatus = integrationStatus;
            // Detail is cut to 4000 characters, the size assumed for the stored column; a null
            // detail is not guarded by the check above.
            integrationTask.IntegrationStatusDetail = integrationStatusDetail.Truncate(4000);

            _integrationTaskRepository.Update(integrationTask);
        }
        catch (DbUpdateException dbUpdateEx)
        {
            throw new PortalMonitorException("UpdateIntegrationTask failure.", dbUpdateEx);
        }
    }

    /// <summary>
    ///     This method removes all integration tasks that have not been updated in the specified number of days.
    /// </summary>
    /// <param name="maxAgeDays">An int representing the max age of the integration tasks in days.</param>
    public async Task CleanupIntegrationTasks(int maxAgeDays)
    {
        // Subtracting one less than maxAgeDays keeps today as a whole day: with maxAgeDays 7 on
        // the 10th at 15:00, cutoff is midnight of the 4th, so records from the 4th onward stay. A
        // value of 0 gives tomorrow's midnight and removes everything.
        DateTime cutoff = DateTime.UtcNow.Date - TimeSpan.FromDays(maxAgeDays - 1);

        Log.Information($"Trying to delete integration task records that were last updated before {cutoff}.");

        int removed = await _integrationTaskRepository.RemoveUpdatedBefore(cutoff);

        Log.Information($"Successfully deleted {removed} integration task records that were last updated before {cutoff}.");
    }

    /// <summary>
    ///     This method enqueues a single integration task for each integration for a given request event.
    ///     This method is called when there is only one event in the request event queue for a given request.
    /// </summary>
    /// <param name="integrationTaskQueue">An IIntegrationTaskQueue instance representing the integration task queue to which the integration tasks are enqueued.</param>
    /// <param name="eventsPerRequest">A request event queue grouped by request id.</param>
    /// <param name="integrations">An Integrations instance containing the integrations to be processed for each event message in the request event queue.</param>
    /// <param name="cancellationToken">
    ///     A cancellationToken for gracefully stopping a task.
    /// </param>
    private void EnqueueConcurrent(IIntegrationTaskQueue integrationTaskQueue, IGrouping<int, RequestEvent> eventsPerRequest, Integrations integrations, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(integrationTaskQueue, nameof(integrationTaskQueue));

        foreach (RequestEvent requestEvent in eventsPerRequest)
        {
            int requestId = requestEvent.RequestId;
            int requestHistoryId = requestEvent.RequestHistoryId;

            foreach (EventIntegrationTrigger eventIntTrigger in requestEvent.EventIntegrationTriggers)
            {
                int integrationId = eventIntTrigger.IntegrationTrigger.IntegrationId;
                IntegrationType integrationType = eventIntTrigger.IntegrationTrigger.IntegrationType;

                // A duplicate returns false and only this trigger is skipped; the other
                // integrations of the event are still tried.
                if (!TryCreateIntegrationTask(requestId, requestHistoryId, integrationId, integrationType, out IntegrationTask? integrationTask))
                    continue;

                if (integrationTask is null)
                    continue;

                // Each created task is queued as its own one-item batch, so integrations of a
                // single event may finish in any order.
                var integrationTasks = new List<(IntegrationTask integrationTask, RequestEvent requestEvent)> { (integrationTask, requestEvent) };
                integrationTaskQueue.QueueIntegrationTasks(integrationTasks, integrations, cancellationToken);
            }
        }
    }

    /// <summary>
    ///     This method enqueues an entire group of integration tasks representing all integrations for all request events
    ///     queued for a particular request.
    ///     This method is called when there is more than one event in the request event queue for a given request.
    /// </summary>
    /// <param name="integrationTaskQueue">An IIntegrationTaskQueue instance representing the integration task queue to which the integration tasks are enqueued.</param>
    /// <param name="eventsPerRequest">A request event queue grouped by request id.</param>
    /// <param name="integrations">An Integrations instance containing the integrations to be processed for each event message in the request event queue.</param>
    /// <param name="cancellationToken">
    ///     A cancellationToken for gracefully stopping a task.
    /// </param>
    private void EnqueueSequential(IIntegrationTaskQueue integrationTaskQueue, IGrouping<int, RequestEvent> eventsPerRequest, Integrations integrations, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(integrationTaskQueue, nameof(integrationTaskQueue));

        var integrationTasks = new List<(IntegrationTask integrationTask, RequestEvent requestEvent)>();

        foreach (RequestEvent requestEvent in eventsPerRequest)
        {
            int requestId = requestEvent.RequestId;
            int requestHistoryId = requestEvent.RequestHistoryId;

            foreach (EventIntegrationTrigger eventIntTrigger in requestEvent.EventIntegrationTriggers)
            {
                int integrationId = eventIntTrigger.IntegrationTrigger.IntegrationId;
                IntegrationType integrationType = eventIntTrigger.IntegrationTrigger.IntegrationType;

                // As in the concurrent path, a duplicate skips only this trigger; tasks already
                // created in this loop are still queued.
                if (!TryCreateIntegrationTask(requestId, requestHistoryId, integrationId, integrationType, out IntegrationTask? integrationTask))
                    continue;

                if (integrationTask is null)
                    continue;

                integrationTasks.Add((integrationTask, requestEvent));
            }
        }

        // An empty list is still queued when no event has triggers, giving the worker a batch with
        // nothing in it.
        integrationTaskQueue.QueueIntegrationTasks(integrationTasks, integrations, cancellationToken);
    }

    /// <summary>
    ///     This method tries to create a new integration task.
    /// </summary>
    /// <param name="requestId">An int representing the id of the request that is going to be updated by the integration task.</param>
    /// <param name="historyId">An int representing the id of the request history entry for the integration task.</param>
    /// <param name="integrationId">An int representing the id of the integration for which the integration task has been created.</param>
    /// <param name="integrationType">An IntegrationType representing the type of the integration for which the integration task has been created.</param>
    /// <param name="created">An IntegrationTask representing the created integration task or null if an integration task with the same id already exists.</param>
    private bool TryCreateIntegrationTask(int requestId, int historyId, int integrationId, IntegrationType integrationType, out IntegrationTask? created)
    {
        DateTime currentTime = DateTime.UtcNow;

        // Owner is stamped from configuration so that only this machine later updates the row; it
        // is truncated to 512 characters for storage.
        var newTask = new IntegrationTask
        {
            Created = currentTime,
            Updated = currentTime,
            Owner = ComputerName.Truncate(512),
            RequestId = requestId,
            RequestHistoryId = historyId,
            IntegrationId = integrationId,
            IntegrationType = integrationType,
            IntegrationStatus = "New"
        };

        try
        {
            Log.Information($"Trying to create new integration task record with unique index {newTask.UniqueIndex}.");

            // The insert doubles as a claim: a unique index on the task record lets only the first
            // instance insert a given task, and later attempts fail with a key violation.
            Result<IntegrationTask> result = _integrationTaskRepository.AddAsync(newTask)
                                                                       .GetAwaiter()
                                                                       .GetResult();

            created = result.Resource;

            Log.Information($"Successfully created integration task record with unique index {created.UniqueIndex} and owner {created.Owner}.");

            return true;
        }
        // this exception is normally raised for trivial reasons and we want the process to continue as normal
        catch (DbUpdateException dbUpdateEx)
        {
            if (!IsUniqueKeyViolation(dbUpdateEx))
                throw new PortalMonitorException("TryCreateIntegrationTask failure.", dbUpdateEx);

            Log.Information($"An integration task record with unique index {newTask.UniqueIndex} already exists.");

            created = null;

            return false;
        }
    }

    private static bool IsUniqueKeyViolation(DbUpdateException dbUpdateEx)
    {
        // Only SQL Server errors are recognised; any other provider's inner exception counts as a
        // real failure.
        if (dbUpdateEx.InnerException is not SqlException sqlEx)
            return false;

        int errorNumber = sqlEx.Number;

        // SQL Server reports 2601 for a duplicate in a unique index and 2627 for a unique
        // constraint violation.
        return errorNumber is 2601 or 2627; // Unique index / constraint violation
    }

    /// <summary>
    /// Read from configuration on each access, so a missing value fails at the first task created
    /// or updated rather than at startup.
    /// </summary>
    private string ComputerName
    {
        get
        {
            string? computerName = _configuration.GetValue<string>("MonitorComputerName");

            if (string.IsNullOrEmpty(computerName))
                throw new PortalMonitorException("Computer Name must be configured.");

            return computerName;
        }
    }
}
