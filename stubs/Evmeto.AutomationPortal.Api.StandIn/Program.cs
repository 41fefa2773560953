// Stand-in start for the web API (Evmeto.AutomationPortal.Api), for a machine without SQL Server, Windows sign-in or
// an Active Directory. It builds the API's own host (Api.Program.CreateHostBuilder) with StandInStartup, which keeps the
// portal database in one SQLite file, and adds what Authentication:Mode=WindowsAuth would add, with stand-ins for
// Negotiate and LDAP: the StandIn sign-in scheme (user name from the X-StandIn-User request header), StandInDirectoryClient
// (users and groups from standin.settings.json), the API's own OnPremAdClaimsTransformation for the roles, and the
// fallback policy that every endpoint needs a signed-in user. standin.settings.json (beside the program) overrides the
// API's appsettings; environment variables and the command line override both (e.g. --SqliteFile /tmp/portal.db).
// The licence check stays in force: no licence can be made here, so licensed routes answer 403.
using System;
using System.IO;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Permission;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Evmeto.AutomationPortal.Api.StandIn
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Api.Program.CreateHostBuilder<StandInStartup>(args)
                .ConfigureAppConfiguration(config => config
                    .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "standin.settings.json"), optional: false)
                    .AddEnvironmentVariables()
                    .AddCommandLine(args))
                .ConfigureServices(services =>
                {
                    services.AddAuthentication(StandInAuthenticationHandler.SchemeName)
                        .AddScheme<AuthenticationSchemeOptions, StandInAuthenticationHandler>(StandInAuthenticationHandler.SchemeName, null);
                    services.AddAuthorization(options => options.FallbackPolicy = options.DefaultPolicy);
                    services.AddScoped<IDirectoryClient, StandInDirectoryClient>();
                    services.AddScoped<IClaimsTransformation, OnPremAdClaimsTransformation>();
                });
    }
}
