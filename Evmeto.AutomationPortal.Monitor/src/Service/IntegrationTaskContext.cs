using System.Collections.Generic;
using System.Threading;
using EnsureThat;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Evmeto.AutomationPortal.Monitor.Domain.Service;

namespace Evmeto.AutomationPortal.Monitor.Service;

/// <summary>
///     The state handed to a worker thread: one batch of integration tasks with their events, the integrations they
///     use, and what the worker needs to create its own database context.
/// </summary>
public class IntegrationTaskContext
{
    public IntegrationTaskContext(
        IConfiguration configuration,
        IDbContextFactory<AppDbContext> dbContextFactory,
        IList<(IntegrationTask integrationTask, RequestEvent requestEvent)> integrationTasks,
        Integrations integrations,
        CancellationToken cancellationToken)
    {
        EnsureArg.IsNotNull(configuration, nameof(configuration));
        EnsureArg.IsNotNull(dbContextFactory, nameof(dbContextFactory));
        EnsureArg.IsNotNull(integrationTasks, nameof(integrationTasks));
        EnsureArg.IsNotNull(integrations, nameof(integrations));

        Configuration = configuration;
        DbContextFactory = dbContextFactory;
        IntegrationTasks = integrationTasks;
        Integrations = integrations;
        CancellationToken = cancellationToken;
    }

    public IConfiguration Configuration { get; }

    public IDbContextFactory<AppDbContext> DbContextFactory { get; }

    public IList<(IntegrationTask integrationTask, RequestEvent requestEvent)> IntegrationTasks { get; }

    public Integrations Integrations { get; }

    public CancellationToken CancellationToken { get; }
}
