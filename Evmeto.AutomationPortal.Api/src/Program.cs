using Evmeto.AutomationPortal.Api.Logger;
using Evmeto.AutomationPortal.Api.Persistence.Repository;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder<Startup>(args).Build().Run();
        }

        /// <summary>
        /// The host as deployed runs Startup; a derived startup (another database provider) is passed as TStartup.
        /// Log entries also go to the Log table of the PortalConnection database.
        /// </summary>
        public static IHostBuilder CreateHostBuilder<TStartup>(string[] args) where TStartup : Startup =>
            Host.CreateDefaultBuilder(args)
                .ConfigureLogging((context, logging) =>
                    logging.AddProvider(new DatabaseLoggerProvider(
                        new DatabaseClient(context.Configuration.GetConnectionString("PortalConnection")))))
                .ConfigureWebHostDefaults(webBuilder => webBuilder.UseStartup<TStartup>());
    }
}
