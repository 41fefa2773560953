using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Evmeto.AutomationPortal.Common.WebProxy;
using Evmeto.AutomationPortal.Monitor.Persistence.Repository;
using Evmeto.AutomationPortal.Monitor.Service;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace Evmeto.AutomationPortal.Monitor
{
    public static class Program
    {
        public static Task<int> Main(string[] args) =>
            Run(args, (configuration, options) => options.UseSqlServer(configuration.GetConnectionString("PortalConnection")));

        /// <summary>
        /// Runs the monitor until it is stopped; <paramref name="configureDbContext"/> chooses the
        /// database provider (SQL Server as deployed).
        /// </summary>
        public static async Task<int> Run(string[] args, Action<IConfiguration, DbContextOptionsBuilder> configureDbContext)
        {
            var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory
            });

            // Set before any monitor class is used: they take their loggers in static fields.
            Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(builder.Configuration)
                .CreateLogger();

            try
            {
                builder.Services.AddSerilog();
                builder.Services.AddDbContextFactory<AppDbContext>(options => configureDbContext(builder.Configuration, options));
                builder.Services.AddSingleton<MonitorService>();
                builder.Services.AddHostedService<MonitorWorker>();

                using var host = builder.Build();

                await ConfigureProxy(host.Services.GetRequiredService<IDbContextFactory<AppDbContext>>());

                await host.RunAsync();
                return Environment.ExitCode;
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "The monitor stopped on an error.");
                return 1;
            }
            finally
            {
                await Log.CloseAndFlushAsync();
            }
        }

        /// <summary>
        /// Reads the proxy from the portal's settings once at start, so a proxy change takes effect
        /// after a restart. An empty proxy URL leaves the default proxy untouched.
        /// </summary>
        private static async Task ConfigureProxy(IDbContextFactory<AppDbContext> dbContextFactory)
        {
            await using var dbContext = await dbContextFactory.CreateDbContextAsync();
            var configSettings = await new ConfigSettingsRepository(dbContext).GetConfigSettingsAsync();

            if (string.IsNullOrWhiteSpace(configSettings.ProxyUrl))
            {
                return;
            }

            HttpClient.DefaultProxy = WebProxyFactory.CreateWebProxy(new ProxySettings
            {
                Url = configSettings.ProxyUrl,
                Username = configSettings.ProxyUsername,
                Password = configSettings.ProxyPassword,
                UseDefaultCredentials = configSettings.ProxyCredentialsDefault,
                BypassList = configSettings.ProxyBypassList
            });
        }

        /// <summary>
        /// Runs the monitor loop until the host stops; the stop ends the loop with an
        /// OperationCanceledException. Any other failure stops the host with exit code 1.
        /// </summary>
        private sealed class MonitorWorker(MonitorService monitorService, IHostApplicationLifetime lifetime) : BackgroundService
        {
            protected override async Task ExecuteAsync(CancellationToken stoppingToken)
            {
                try
                {
                    await monitorService.Run(stoppingToken);
                }
                catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                {
                    Log.Information("The monitor was stopped.");
                }
                catch (Exception ex)
                {
                    Log.Fatal(ex, "The monitor stopped on an error.");
                    Environment.ExitCode = 1;
                    lifetime.StopApplication();
                }
            }
        }
    }
}
