using System.Net;
using System.Net.Sockets;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Evmeto.AutomationPortal.Monitor.Domain.Exception;
using Evmeto.AutomationPortal.Monitor.Domain.Service;
using Evmeto.AutomationPortal.Monitor.Persistence.Repository;
using Evmeto.AutomationPortal.Monitor.Service;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Configuration;

namespace Evmeto.AutomationPortal.Tests.Monitor;

/// <summary>The Monitor's jobs and rules through its own services, on a SQLite file as its stand-in start uses.</summary>
public sealed class MonitorTests : IDisposable
{
    private readonly string _file = Path.Combine(Path.GetTempPath(), $"monitor-{Guid.NewGuid():N}.db");
    /// <summary>
    /// MonitorService and the tests share this factory, so every context it creates works on the
    /// same file.
    /// </summary>
    private readonly PooledDbContextFactory<AppDbContext> _factory;

    public MonitorTests()
    {
        var options = new DbContextOptionsBuilder<AppDbContext>();
        AutomationPortal.Monitor.StandIn.Program.UseSqlite(options, _file);
        _factory = new PooledDbContextFactory<AppDbContext>(options.Options);
        using var db = _factory.CreateDbContext();
        // EnsureCreated builds the schema straight from the model, with no migrations.
        db.Database.EnsureCreated();
    }

    public void Dispose()
    {
        // Pooled SQLite connections keep the file open, and clearing them lets the delete succeed.
        SqliteConnection.ClearAllPools();
        File.Delete(_file);
    }

    [Fact]
    public async Task Run_SendsEventsToWebhooks_RecordsOutcomes_StopsOnCancel()
    {
        using var listener = StartListener();
        // Bound and not listening: connections are refused, and the port stays ours.
        using var closed = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        closed.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        var db = _factory.CreateDbContext();
        var listening = Webhook(db, listener.Prefixes.First() + "hook");
        var refused = Webhook(db, $"http://127.0.0.1:{((IPEndPoint)closed.LocalEndPoint!).Port}/hook");
        var offering = Offering(db);
        // Both webhooks are triggered by Approved on the same offering, so one history row gives
        // two tasks.
        Trigger(db, new OfferingIntegrationTrigger { Offering = offering }, listening, RequestState.Approved);
        Trigger(db, new OfferingIntegrationTrigger { Offering = offering }, refused, RequestState.Approved);
        // Run reads history created from its launch on: this row is dated just ahead of it.
        History(db, offering, RequestState.Approved, DateTime.UtcNow.AddMinutes(1));

        using var cts = new CancellationTokenSource();
        // 15 seconds is the lowest interval allowed. The run goes on in the background until it is
        // cancelled in finally.
        var run = new MonitorService(Config(15), _factory).Run(cts.Token);
        try
        {
            // WaitAsync throws TimeoutException if no webhook call arrives within 20 seconds.
            var call = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(20));
            var body = await new StreamReader(call.Request.InputStream).ReadToEndAsync();
            // Closing the response answers the call, which the monitor records as Complete.
            call.Response.Close();
            // The configured header reaches the webhook with its value.
            Assert.Equal("s3cret", call.Request.Headers["X-Token"]);
            Assert.Contains("\"RequestState\":\"Approved\"", body);
            Assert.Contains("\"OfferingName\":\"offering\"", body);

            // Polls until both tasks have left New.
            var tasks = await WaitForOutcomes(2);
            Assert.Equal("Complete", tasks.Single(t => t.IntegrationId == listening.Id).IntegrationStatus);
            var failed = tasks.Single(t => t.IntegrationId == refused.Id);
            Assert.Equal("Failed", failed.IntegrationStatus);
            // The failure detail names the refused port.
            Assert.Contains(new Uri(refused.Endpoint).Port.ToString(), failed.IntegrationStatusDetail);
        }
        finally
        {
            cts.Cancel();
            // Gives the run up to 10 seconds to stop, without failing here if it does not.
            await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(10)));
        }
        // With zero time, WaitAsync fails at once unless the run has finished, so this proves it
        // ended, and ended by cancellation.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => run.WaitAsync(TimeSpan.Zero));
    }

    [Fact]
    public async Task CleanupIntegrationTasks_RemovesOnlyTasksOlderThanMaxAge()
    {
        var db = _factory.CreateDbContext();
        // One task is 61 days old and one is 59. With a 60-day limit only the first goes.
        // RequestId holds the age so the survivor can be identified.
        foreach (var days in new[] { 61, 59 })
        {
            var updated = DateTime.UtcNow.AddDays(-days);
            db.IntegrationTasks.Add(new IntegrationTask { Created = updated, Updated = updated, Owner = "test", RequestId = days, IntegrationStatus = "Complete" });
        }
        db.SaveChanges();

        await new IntegrationTaskService(Config(), new IntegrationTaskRepository(db)).CleanupIntegrationTasks(60);

        // A new context reads the table as left after the cleanup.
        Assert.Equal(59, Assert.Single(_factory.CreateDbContext().IntegrationTasks).RequestId);
    }

    /// <summary>
    /// levels lists which levels get an Approved trigger. The offering beats its folder, the folder
    /// beats the service, and the service beats the root. For example, "folder service root" picks
    /// folder, and with no level the event has no triggers.
    /// </summary>
    [Theory]
    [InlineData("offering folder service root", "offering")]
    [InlineData("folder service root", "folder")]
    [InlineData("service root", "service")]
    [InlineData("root", "root")]
    [InlineData("", null)]
    public async Task GetRequestEvents_TheFirstLevelWithATriggerOnTheRequestStateWins(string levels, string? expected)
    {
        var db = _factory.CreateDbContext();
        var offering = Offering(db);
        // The webhook that every Rejected trigger points at. It must never be chosen.
        var otherState = Webhook(db, "http://127.0.0.1:1/other");
        var webhooks = new Dictionary<string, WebhookIntegration>();
        foreach (var level in new[] { "offering", "folder", "service", "root" })
        {
            webhooks[level] = Webhook(db, $"http://127.0.0.1:1/{level}");
            // The folder level is an offering trigger on the offering's parent folder.
            IntegrationTriggerBase NewTrigger() => level switch
            {
                "offering" => new OfferingIntegrationTrigger { Offering = offering },
                "folder" => new OfferingIntegrationTrigger { Offering = offering.Parent },
                "service" => new ServiceIntegrationTrigger { Service = offering.Service },
                _ => new RootIntegrationTrigger()
            };
            // Every level has a trigger on another state; those never count.
            Trigger(db, NewTrigger(), otherState, RequestState.Rejected);
            if (levels.Split(' ').Contains(level))
                Trigger(db, NewTrigger(), webhooks[level], RequestState.Approved);
        }
        // One Approved history row created now, inside the one-minute window queried below.
        History(db, offering, RequestState.Approved, DateTime.UtcNow);

        var service = new RequestEventService(new RequestRepository(db), new IntegrationRepository(db));
        var events = await service.GetRequestEvents(DateTime.UtcNow.AddMinutes(-1), [], CancellationToken.None);

        var chosen = Assert.Single(events).EventIntegrationTriggers.Select(t => t.IntegrationTrigger.IntegrationId);
        // Only the winning level's webhook appears, and the Rejected triggers never do.
        Assert.Equal(expected == null ? [] : new[] { webhooks[expected].Id }, chosen);
    }

    [Fact]
    public void EnqueueIntegrationTasks_OneTaskPerTrigger_OneBatchForARequestWithSeveralEvents()
    {
        var db = _factory.CreateDbContext();
        var queue = new RecordingQueue();
        // Request 1 has two history events and request 2 has one. Every event carries triggers for
        // integrations 7 and 8.
        var events = new List<RequestEvent> { Event(1, 11, 7, 8), Event(1, 12, 7, 8), Event(2, 21, 7, 8) };

        new IntegrationTaskService(Config(), new IntegrationTaskRepository(db))
            .EnqueueIntegrationTasks(queue, events, new Integrations(), CancellationToken.None);

        // Request 1's two events travel together in order; request 2's single event is split per trigger.
        Assert.Equal(new[] { "1/11/7 1/11/8 1/12/7 1/12/8", "2/21/7", "2/21/8" },
            queue.Batches.Select(b => string.Join(" ", b.Select(t => $"{t.integrationTask.RequestId}/{t.integrationTask.RequestHistoryId}/{t.integrationTask.IntegrationId}"))).Order());
        // Each stored task starts as New, owned by the MonitorComputerName from Config.
        Assert.All(_factory.CreateDbContext().IntegrationTasks, t => Assert.Equal(("New", "test"), (t.IntegrationStatus, t.Owner)));
        // Six tasks in all: three events times two triggers.
        Assert.Equal(6, _factory.CreateDbContext().IntegrationTasks.Count());
    }

    [Fact]
    public async Task Run_RefusesAnIntervalBelow15Seconds()
    {
        // The token is already cancelled, yet the interval check still throws, so that check comes
        // before any look at cancellation.
        var run = new MonitorService(Config(14), _factory).Run(new CancellationToken(canceled: true));

        Assert.Equal("MonitorIntervalSeconds must be at least 15 seconds.", (await Assert.ThrowsAsync<PortalMonitorException>(() => run)).Message);
    }

    /// <summary>
    /// A null interval leaves MonitorIntervalSeconds unset. "test" becomes the Owner of every task
    /// the service stores.
    /// </summary>
    private static IConfiguration Config(int? intervalSeconds = null) => new ConfigurationBuilder()
        .AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["MonitorIntervalSeconds"] = intervalSeconds?.ToString(),
            ["MonitorComputerName"] = "test"
        })
        .Build();

    private async Task<List<IntegrationTask>> WaitForOutcomes(int count)
    {
        // Polls every 100 ms up to 200 times, about 20 seconds. A new no-tracking context each
        // time avoids reusing entities read earlier.
        for (var i = 0; i < 200; i++)
        {
            var tasks = await _factory.CreateDbContext().IntegrationTasks.AsNoTracking().ToListAsync();
            if (tasks.Count == count && tasks.All(t => t.IntegrationStatus != "New"))
                return tasks;
            await Task.Delay(100);
        }
        throw new TimeoutException("The integration tasks got no outcome.");
    }

    // HttpListener takes no port 0: a free port is probed, and probed again if another process takes it first.
    private static HttpListener StartListener()
    {
        // Up to five attempts. From the fifth on, the when filter no longer matches, so a failed
        // Start's HttpListenerException propagates.
        for (var attempt = 1; ; attempt++)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/");
            // The probe is stopped so HttpListener can bind the port. Another process may take it
            // in between, hence the retry.
            probe.Stop();
            try
            {
                listener.Start();
                return listener;
            }
            catch (HttpListenerException) when (attempt < 5)
            {
                listener.Close();
            }
        }
    }

    // A service with a folder holding one offering.
    private static Offering Offering(AppDbContext db)
    {
        var service = new Service { Name = "service", Active = true };
        var folder = new Offering { Name = "folder", OfferingType = OfferingType.Folder, Service = service };
        // The offering's Parent is the folder, which the trigger test uses as its folder level.
        var offering = new Offering { Name = "offering", OfferingType = OfferingType.Offering, Service = service, Parent = folder };
        db.AddRange(service, folder, offering);
        db.SaveChanges();
        return offering;
    }

    private static WebhookIntegration Webhook(AppDbContext db, string endpoint)
    {
        // Every webhook sends X-Token: s3cret, which the run test checks on the received call.
        var webhook = new WebhookIntegration
        {
            Name = endpoint, Endpoint = endpoint,
            WebhookIntegrationHeaders = [new WebhookIntegrationHeader { HeaderName = "X-Token", HeaderValue = "s3cret" }]
        };
        db.Add(webhook);
        db.SaveChanges();
        return webhook;
    }

    private static void Trigger(AppDbContext db, IntegrationTriggerBase trigger, WebhookIntegration webhook, string state)
    {
        // IntegrationId comes from the saved webhook, so the webhook must be saved before its
        // triggers.
        trigger.IntegrationId = webhook.Id;
        trigger.IntegrationType = IntegrationType.Webhook;
        trigger.RequestState = state;
        trigger.Active = true;
        db.Add(trigger);
        db.SaveChanges();
    }

    private static void History(AppDbContext db, Offering offering, string state, DateTime created)
    {
        db.Add(new RequestState { Value = state });
        // Adds a row for the state, the request and one history row, all in one save. created is
        // the history time that the monitor compares with its start or query window.
        var request = new Request { Offering = offering, OfferingName = offering.Name, ServiceId = offering.ServiceId, State = state, Data = "{}" };
        db.Add(new RequestHistory { Request = request, Created = created, Action = state, ActionType = ActionType.Request, RequestState = state });
        db.SaveChanges();
    }

    /// <summary>
    /// Builds an in-memory event with offering-level Approved triggers for the given integration
    /// ids and empty lists at the other levels. Nothing is stored.
    /// </summary>
    private static RequestEvent Event(int requestId, int historyId, params int[] integrationIds) => new()
    {
        RequestHistoryId = historyId, Action = "Approved", Created = DateTime.UtcNow, RequestId = requestId, RequestData = "{}",
        RequestState = RequestState.Approved, OfferingId = 1, OfferingName = "offering", ServiceId = 1, ServiceName = "service",
        OfferingIntegrationTriggers = integrationIds.Select(id => (IntegrationTriggerBase)new OfferingIntegrationTrigger
            { IntegrationId = id, IntegrationType = IntegrationType.Webhook, RequestState = RequestState.Approved }).ToList(),
        FolderIntegrationTriggers = [], ServiceIntegrationTriggers = [], RootIntegrationTriggers = []
    };

    /// <summary>
    /// Keeps each batch handed to the queue instead of sending it, so the test can read how tasks
    /// were grouped.
    /// </summary>
    private sealed class RecordingQueue : IIntegrationTaskQueue
    {
        public List<IList<(IntegrationTask integrationTask, RequestEvent requestEvent)>> Batches { get; } = [];

        public void QueueIntegrationTasks(IList<(IntegrationTask integrationTask, RequestEvent requestEvent)> integrationTasks,
            Integrations integrations, CancellationToken cancellationToken) => Batches.Add(integrationTasks);
    }
}
