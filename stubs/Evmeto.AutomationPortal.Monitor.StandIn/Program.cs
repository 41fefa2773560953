// Stand-in start for the Monitor (Evmeto.AutomationPortal.Monitor), for machines without SQL Server.
// It runs the Monitor's own host (Evmeto.AutomationPortal.Monitor.Program.Run) with EF Core's SQLite provider on one
// file, the file the API's stand-in start uses, so a request made through the API reaches the Monitor. The file is the
// setting "SqliteFile" (command line --SqliteFile <path> or environment SqliteFile; default portal.db in the working
// directory). The schema is created from the EF model if the file has none, and SQL Server's newid(), which the model
// uses as a column default, is registered as a SQLite function on every connection. All other settings are the
// Monitor's own (its appsettings.json, overridable on the command line, e.g. --MonitorIntervalSeconds 15).
using System;
using System.Threading.Tasks;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace Evmeto.AutomationPortal.Monitor.StandIn
{
    public static class Program
    {
        public static Task<int> Main(string[] args)
        {
            var sqliteFile = new ConfigurationBuilder()
                .AddEnvironmentVariables()
                .AddCommandLine(args)
                .Build()["SqliteFile"] ?? "portal.db";

            var options = new DbContextOptionsBuilder<AppDbContext>();
            UseSqlite(options, sqliteFile);
            using (var dbContext = new AppDbContext(options.Options))
            {
                dbContext.Database.EnsureCreated();
            }

            return Monitor.Program.Run(args, (_, dbOptions) => UseSqlite(dbOptions, sqliteFile));
        }

        /// <summary>
        /// SQLite on the given file, with newid() available on every connection.
        /// </summary>
        public static DbContextOptionsBuilder UseSqlite(DbContextOptionsBuilder options, string sqliteFile) =>
            options.UseSqlite($"Data Source={sqliteFile}").AddInterceptors(new Evmeto.AutomationPortal.StandIn.NewIdFunction());
    }
}
