using Evmeto.AutomationPortal.Api.StandIn;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Evmeto.AutomationPortal.Tests.Api;

/// <summary>
/// Runs API jobs behind the licence check (design.md § The licence): the host is built exactly as the stand-in start
/// builds it, on its own temporary SQLite file, and not started. A scope signed in as a user of the stand-in's settings
/// (alice: administrator and reporting, oscar: operator, dana: developer, rita: reporting) carries the HttpContext user
/// the stand-in scheme sets, with the roles OnPremAdClaimsTransformation gives, and resolves what the route would reach.
/// </summary>
public sealed class StandInJobHost : IDisposable
{
    private readonly string _sqliteFile = Path.Combine(Path.GetTempPath(), $"standin-{Guid.NewGuid():N}.db");
    private readonly IHost _host;

    public StandInJobHost() =>
        _host = Program.CreateHostBuilder(["--SqliteFile", _sqliteFile]).Build();

    /// <summary>
    /// Not async, so the HttpContext set here stays visible to the caller (IHttpContextAccessor is async-local).
    /// </summary>
    public Task<JobScope> SignInAsync(string userName)
    {
        var scope = _host.Services.CreateAsyncScope();
        var httpContext = new DefaultHttpContext
        {
            RequestServices = scope.ServiceProvider,
            User = StandInAuthenticationHandler.CreatePrincipal(userName)
        };
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = httpContext;
        return WithRolesAsync(new JobScope(scope, httpContext));
    }

    private static async Task<JobScope> WithRolesAsync(JobScope job)
    {
        job.HttpContext.User = await job.Get<IClaimsTransformation>().TransformAsync(job.HttpContext.User);
        return job;
    }

    public void Dispose()
    {
        _host.Dispose();
        SqliteConnection.ClearAllPools();
        File.Delete(_sqliteFile);
    }
}

public sealed class JobScope(AsyncServiceScope scope, HttpContext httpContext) : IAsyncDisposable
{
    public HttpContext HttpContext { get; } = httpContext;

    public T Get<T>() where T : notnull => scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// The controller as MVC would make it for this request.
    /// </summary>
    public T Controller<T>() where T : ControllerBase
    {
        var controller = ActivatorUtilities.CreateInstance<T>(scope.ServiceProvider);
        controller.ControllerContext = new ControllerContext { HttpContext = HttpContext };
        return controller;
    }

    public ValueTask DisposeAsync() => scope.DisposeAsync();
}
