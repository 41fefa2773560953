/*
 * Runs the monitoring loop that polls request history for new events, queues webhook integration
 * work for them, and deletes old integration tasks. Each cycle opens a fresh database context,
 * builds the request-event and integration-task services over it, and disposes it when the cycle
 * ends. A time cursor and the ids already seen at that time carry over between cycles, so each
 * event is picked up once. The integration task queue is built once in the constructor and shared
 * by every cycle. Failures other than cancellation are logged and the loop continues.
 */
using EnsureThat;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Evmeto.AutomationPortal.Monitor.Domain.Exception;
using Evmeto.AutomationPortal.Monitor.Domain.Service;
using Evmeto.AutomationPortal.Monitor.Persistence.Repository;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using ILogger = Serilog.ILogger;
using Log = Serilog.Log;

namespace Evmeto.AutomationPortal.Monitor.Service
{
    public sealed class MonitorService
    {
        /// <summary>
        /// Used when MonitorIntervalSeconds is absent; configured values below the 15-second
        /// minimum are rejected rather than raised.
        /// </summary>
        private const int MonitorIntervalSecondsDefault = 60;
        private const int MonitorIntervalSecondsMin = 15;
        private const int MaxIntegrationTaskAgeDaysDefault = 60;

        private readonly IConfiguration _configuration;
        private readonly IDbContextFactory<AppDbContext> _dbContextFactory;
        private static readonly ILogger Logger = Log.ForContext<MonitorService>();

        private readonly IntegrationTaskQueue _integrationTaskQueue;

        public MonitorService(IConfiguration configuration, IDbContextFactory<AppDbContext> dbContextFactory)
        {
            EnsureArg.IsNotNull(configuration, nameof(configuration));
            EnsureArg.IsNotNull(dbContextFactory, nameof(dbContextFactory));

            _configuration = configuration;
            _dbContextFactory = dbContextFactory;

            // Created once and reused by every cycle, unlike the services, which are rebuilt
            // around each cycle's context.
            _integrationTaskQueue = new IntegrationTaskQueue(configuration, dbContextFactory);
        }

        public async Task Run(CancellationToken cancellationToken)
        {
            // The interval is read once, so a later configuration change does not alter it during
            // this run; a value below the minimum throws here, before the loop starts.
            var intervalSeconds = TimeSpan.FromSeconds(MonitorIntervalSeconds);
            Logger.Information($"Launched. Monitor interval: {intervalSeconds}.");

            // The cursor starts at launch time, so history created before the monitor started is
            // not processed.
            var start = DateTime.UtcNow;
            var previousIds = new System.Collections.Generic.List<int>();

            while (!cancellationToken.IsCancellationRequested)
            {
                // A new context each cycle means entities tracked in one cycle are not seen by the
                // next; the finally block disposes it even when a step throws.
                var dbContext = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
                try
                {
                    var requestEventService = CreateRequestEventService(dbContext);
                    var integrationTaskService = CreateIntegrationTaskService(dbContext);

                    var (newStart, newPreviousIds) = await DetectAndProcessEvents(start, previousIds, requestEventService, integrationTaskService, cancellationToken);
                    start = newStart;
                    previousIds = newPreviousIds;

                    await CleanupIntegrationTasks(integrationTaskService, cancellationToken);

                    // Cancellation during the wait surfaces as OperationCanceledException from
                    // Run, after the finally block disposes the context, instead of reaching the
                    // closing log line.
                    await Delay(intervalSeconds, cancellationToken);
                }
                finally
                {
                    if (dbContext != null)
                    {
                        await dbContext.DisposeAsync();
                    }
                }
            }

            Logger.Information("Cancellation was requested.");
        }

        private async Task CleanupIntegrationTasks(IntegrationTaskService integrationTaskService, CancellationToken cancellationToken)
        {
            try
            {
                // Skips cleanup when cancellation arrived during event processing, so the loop can
                // stop before deleting anything.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                await integrationTaskService.CleanupIntegrationTasks(MaxIntegrationTaskAgeDays);
            }
            catch (PortalMonitorException e)
            {
                Logger.Error(e, "CleanupIntegrationTasks failure.");
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so it ends Run; all other failures are only logged and
                // the next cycle runs.
                throw;
            }
            catch (Exception e)
            {
                Logger.Error(e, "CleanupIntegrationTasks failure.");
            }
        }

        private async Task<(DateTime newStart, System.Collections.Generic.List<int> newPreviousIds)> DetectAndProcessEvents(
            DateTime start,
            System.Collections.Generic.List<int> previousIds,
            RequestEventService requestEventService,
            IntegrationTaskService integrationTaskService,
            CancellationToken cancellationToken)
        {
            try
            {
                var events = await requestEventService.GetRequestEvents(start, previousIds, cancellationToken);
                if (events.Count <= 0)
                {
                    return (start, previousIds);
                }

                // Treats the last event as the newest: events at 10:01 (id 5) and 10:02 (ids 7, 8)
                // move the cursor to 10:02 and the seen ids to [5, 7, 8].
                var newStart = events.Last().Created;
                // Replaces rather than extends the list when the cursor advances: only ids from this
                // batch matter, because the new cursor equals the last event's time and older ids
                // fall below it. If the cursor stays put, earlier ids at that time are kept.
                var newPreviousIds = events.Select(ev => ev.RequestHistoryId).ToList();
                if (newStart == start)
                {
                    newPreviousIds.AddRange(previousIds.Except(newPreviousIds));
                }

                var integrations = await requestEventService.GetIntegrations(events, cancellationToken);
                // Even with nothing to dispatch, the advanced cursor and ids are returned so these
                // events are not fetched again.
                if (integrations.WebhookIntegrations.Count <= 0)
                {
                    return (newStart, newPreviousIds);
                }

                integrationTaskService.EnqueueIntegrationTasks(_integrationTaskQueue, events, integrations, cancellationToken);
                return (newStart, newPreviousIds);
            }
            catch (PortalMonitorException ex)
            {
                Logger.Error(ex, "DetectAndProcessEvents failure.");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "DetectAndProcessEvents failure.");
            }

            // On a logged failure the old cursor and ids are returned, so the same window is
            // queried again next cycle.
            return (start, previousIds);
        }

        private static RequestEventService CreateRequestEventService(AppDbContext dbContext) => new RequestEventService(
            new RequestRepository(dbContext),
            new IntegrationRepository(dbContext)
        );

        private IntegrationTaskService CreateIntegrationTaskService(AppDbContext dbContext) => new IntegrationTaskService(
            _configuration,
            new IntegrationTaskRepository(dbContext)
        );

        /// <summary>
        /// Any error other than cancellation is logged and the cycle ends without waiting further.
        /// </summary>
        private static async Task Delay(TimeSpan intervalSeconds, CancellationToken cancellationToken)
        {
            try
            {
                Logger.Information($"Delay {intervalSeconds}");
                await Task.Delay(intervalSeconds, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Delay failure.");
            }
        }

        /// <summary>
        /// Example: absent gives 60, 10 throws PortalMonitorException, and 15 or more is used as
        /// given.
        /// </summary>
        private int MonitorIntervalSeconds
        {
            get
            {
                var monitorIntervalSeconds = _configuration.GetValue<int?>("MonitorIntervalSeconds");

                if (monitorIntervalSeconds == null)
                {
                    return MonitorIntervalSecondsDefault;
                }

                if (monitorIntervalSeconds < MonitorIntervalSecondsMin)
                {
                    throw new PortalMonitorException(string.Format(CultureInfo.InvariantCulture, Resources.LowMonitorInterval, MonitorIntervalSecondsMin));
                }

                return monitorIntervalSeconds.Value;
            }
        }

        /// <summary>
        /// Read on every cleanup, defaulting to 60 days when absent; no lower bound is enforced
        /// here.
        /// </summary>
        private int MaxIntegrationTaskAgeDays => _configuration.GetValue<int?>("MaxIntegrationTaskAgeDays").GetValueOrDefault(MaxIntegrationTaskAgeDaysDefault);
    }
}
