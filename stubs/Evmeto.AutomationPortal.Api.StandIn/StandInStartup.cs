// Stand-in for SQL Server as the portal database: the API's Startup with EF Core's SQLite provider on one file (setting
// SqliteFile, the file the Monitor's stand-in start also uses). SQL Server's newid(), which the model uses as a column
// default, is registered as a SQLite function on every connection. When the host is built, the schema is created from
// the EF model if the file has none, and the rows that "Create Tables.sql" inserts are added if missing: the one
// ConfigSettings row (release 4.6.3, its plain defaults) with role groups that name the groups of standin.settings.json,
// the request states and the logos' FileContent rows (logo1 to logo3, image/png, no content).
using System;
using System.Linq;
using System.Threading.Tasks;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace Evmeto.AutomationPortal.Api.StandIn
{
    public class StandInStartup : Startup
    {
        public const string AdminGroup = "StandIn Admins";
        public const string DevGroup = "StandIn Developers";
        public const string OperatorGroup = "StandIn Operators";
        public const string ReportingGroup = "StandIn Reporting";

        public StandInStartup(IConfiguration configuration) : base(configuration)
        {
            var options = new DbContextOptionsBuilder<AppDbContext>();
            ConfigureDbContextOptions(options);
            using var context = new AppDbContext(options.Options);
            context.Database.EnsureCreated();

            if (!context.ConfigSettings.Any())
            {
                context.ConfigSettings.Add(new ConfigSettings
                {
                    CurrencySymbol = "$",
                    DashboardRefreshMin = 5,
                    EnableWiki = true,
                    PortalName = "Automation Portal",
                    QueryTimeoutSec = 30,
                    Version = "4.6.3",
                    MaxRequestAttachmentMb = 10,
                    AdminGroup = AdminGroup,
                    DevGroup = DevGroup,
                    OperatorGroup = OperatorGroup,
                    ReportingGroup = ReportingGroup
                });
            }

            if (!context.RequestStates.Any())
            {
                context.RequestStates.AddRange(
                    new[] { RequestState.New, RequestState.InProgress, RequestState.PendingApproval, RequestState.Approved,
                            RequestState.Rejected, RequestState.Closed, RequestState.Complete, RequestState.Failed }
                        .Select(value => new RequestState { Value = value }));
            }

            if (!context.FileContent.Any())
            {
                context.FileContent.AddRange(Enumerable.Range(1, 3)
                    .Select(i => new FileContent { Name = $"logo{i}", FileName = $"logo{i}.png", ContentType = "image/png" }));
            }

            context.SaveChanges();
        }

        protected override void ConfigureDbContextOptions(DbContextOptionsBuilder options)
        {
            options.UseSqlite($"Data Source={Configuration["SqliteFile"]}").AddInterceptors(new Evmeto.AutomationPortal.StandIn.NewIdFunction());
        }
    }
}
