/*
 * Works through one batch of integration tasks from an IntegrationTaskContext in list order. For
 * each task it picks a handler by integration type and lets the handler send the request event. It
 * then writes the outcome, either Complete or Failed with the exception's message chain, through
 * IntegrationTaskService on a new database context. Cancellation stops the batch before the next
 * task starts.
 */
using System;
using System.Threading.Tasks;
using EnsureThat;
using Serilog;

using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Monitor.Domain.Exception;
using Evmeto.AutomationPortal.Monitor.Persistence.Repository;
using Evmeto.AutomationPortal.Monitor.Webhook;

namespace Evmeto.AutomationPortal.Monitor.Service;

/// <summary>
///     Runs one queued batch of integration tasks in order and records each outcome on its task.
/// </summary>
public class IntegrationTaskHandler
{
    /// <summary>
    /// The logger is made from Serilog's static Log.Logger when this type is first used, so that
    /// logger must already be configured by then.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext<IntegrationTaskHandler>();

    private readonly IntegrationTaskContext _context;

    public IntegrationTaskHandler(IntegrationTaskContext context)
    {
        EnsureArg.IsNotNull(context, nameof(context));

        _context = context;
    }

    /// <summary>
    ///     Handles the tasks one after another; a failed task is recorded as failed and the next one still runs.
    /// </summary>
    public async Task HandleIntegrationTasks()
    {
        foreach (var (integrationTask, requestEvent) in _context.IntegrationTasks)
        {
            // Cancellation is checked only between tasks. A task that is already sending runs to
            // its end, and the tasks after it are left with no recorded status.
            if (_context.CancellationToken.IsCancellationRequested)
                return;

            string integrationStatus;
            string integrationStatusDetail;

            // The handler lookup is inside the try, so an unsupported integration type or a
            // missing webhook is recorded as Failed and the loop goes on.
            try
            {
                IIntegrationHandler integrationHandler = GetIntegrationHandler(integrationTask);

                await integrationHandler.HandleIntegrationTask(integrationTask, requestEvent);

                integrationStatus = "Complete";
                integrationStatusDetail = $"Request event {requestEvent.RequestHistoryId} sent to {integrationHandler.GetIntegrationName(integrationTask)}.";
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Integration task {integrationTask.Id} failed.");

                integrationStatus = "Failed";
                integrationStatusDetail = ex.GetMessageChain();
            }

            // Each task gets its own short-lived context, disposed at the end of the iteration, so
            // no context is shared across tasks or threads.
            await using var dbContext = await _context.DbContextFactory.CreateDbContextAsync();
            var integrationTaskService = new IntegrationTaskService(_context.Configuration, new IntegrationTaskRepository(dbContext));

            // This call is outside the try, so an exception while writing the status ends the loop
            // and leaves the remaining tasks unhandled.
            await integrationTaskService.UpdateIntegrationTask(integrationTask.Id, integrationStatus, integrationStatusDetail);

            Log.Information($"Integration task {integrationTask.Id}: {integrationStatus}.");
        }
    }

    /// <summary>
    /// A new handler and WebhookClient are made for each task. Any type other than Webhook throws,
    /// and the caller records that task as Failed.
    /// </summary>
    private IIntegrationHandler GetIntegrationHandler(IntegrationTask integrationTask) =>
        integrationTask.IntegrationType switch
        {
            IntegrationType.Webhook => new WebhookIntegrationHandler(_context.Integrations, new WebhookClient()),
            _ => throw new PortalMonitorException($"Integration type {integrationTask.IntegrationType} is not supported.")
        };
}
