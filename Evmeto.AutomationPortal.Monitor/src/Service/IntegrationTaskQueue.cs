using System;
using System.Collections.Generic;
using System.Threading;
using EnsureThat;
using Serilog;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Evmeto.AutomationPortal.Monitor.Domain.Exception;
using Evmeto.AutomationPortal.Monitor.Domain.Service;

namespace Evmeto.AutomationPortal.Monitor.Service;

/// <summary>
///     Provides methods to manage the integration task queue.
/// </summary>
public class IntegrationTaskQueue : IIntegrationTaskQueue
{
    private static readonly ILogger Log = Serilog.Log.ForContext<IntegrationTaskQueue>();

    private readonly IConfiguration _configuration;

    private readonly IDbContextFactory<AppDbContext> _dbContextFactory;

    /// <summary>
    ///     This constructor initializes an instance of the <see cref="IntegrationTaskQueue" /> class.
    /// </summary>
    /// <param name="configuration">The IConfiguration instance.</param>
    /// <param name="dbContextFactory">The IDbContextFactory instance.</param>
    public IntegrationTaskQueue(IConfiguration configuration, IDbContextFactory<AppDbContext> dbContextFactory)
    {
        EnsureArg.IsNotNull(configuration, nameof(configuration));
        EnsureArg.IsNotNull(dbContextFactory, nameof(dbContextFactory));

        _configuration = configuration;
        _dbContextFactory = dbContextFactory;
    }

    /// <summary>
    ///     This method queues a list of integration tasks for processing.
    /// </summary>
    /// <param name="integrationTasks">A list of IntegrationTask instances representing the integration tasks to be queued.</param>
    /// <param name="integrations">The Integrations instance containing the integrations to be processed for each request event.</param>
    /// <param name="cancellationToken">
    ///     A cancellationToken for gracefully stopping a task.
    /// </param>
    public void QueueIntegrationTasks(IList<(IntegrationTask integrationTask, RequestEvent requestEvent)> integrationTasks, Integrations integrations, CancellationToken cancellationToken)
    {
        try
        {
            // The context carries the factory rather than a context instance, so the worker thread
            // can create its own database context away from the caller's.
            var context = new IntegrationTaskContext(_configuration, _dbContextFactory, integrationTasks, integrations, cancellationToken);

            // Each call hands one context to a pool thread, so separate calls can run in parallel
            // while the list inside one context stays together.
            ThreadPool.QueueUserWorkItem(ThreadProc, context);

            Log.Information("Queued integration task(s).");
        }
        catch (NotSupportedException notSupportedEx)
        {
            // Only these two exception types are wrapped; anything else from building the context
            // or queuing propagates unchanged.
            throw new PortalMonitorException($"{nameof(QueueIntegrationTasks)} failure.", notSupportedEx);
        }
        catch (ArgumentNullException argNullEx)
        {
            throw new PortalMonitorException($"{nameof(QueueIntegrationTasks)} failure.", argNullEx);
        }
    }

    /// <summary>
    ///     This static method runs a thread that starts processing integration tasks on a separate thread..
    /// </summary>
    /// <param name="threadContext">An object that represents the thread context containing the state of the thread.</param>
    public static void ThreadProc(object? threadContext)
    {
        try
        {
            // Throws when the state is null, which lands in the catch below and is logged, so the
            // cast never sees a null.
            EnsureArg.IsNotNull(threadContext, nameof(threadContext));

            var context = (IntegrationTaskContext)threadContext!;

            var integrationTaskHandler = new IntegrationTaskHandler(context);

            integrationTaskHandler.HandleIntegrationTasks()
                                  .GetAwaiter()
                                  .GetResult();
        }
        catch (Exception ex)
        {
            Log.Error(
                      ex,
                      ex.Message);
        }
    }
}
