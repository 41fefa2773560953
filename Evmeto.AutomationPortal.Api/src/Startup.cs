/*
 * Sets up the web API host in two stages: ConfigureServices fills the dependency injection
 * container, and Configure then builds the request pipeline. Before registering anything,
 * ConfigureServices reads proxy settings from the portal database and may set a process-wide
 * default HttpClient proxy. It then registers MVC with custom JSON and validation-error handling,
 * API versioning, pagination query names, optional Swagger, an EF Core context on SQL Server, and
 * per-request repositories and services. Both stages read the "Swagger:Enabled" setting, and the
 * proxy lookup and EF Core both use the "PortalConnection" connection string.
 */
using System.Linq;
using System.Net.Http;
using System.Text.Json.Serialization;
using Asp.Versioning;
using Asp.Versioning.ApiExplorer;
using AutoMapper;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Extension;
using Evmeto.AutomationPortal.Api.ImportExport;
using Evmeto.AutomationPortal.Api.Middleware;
using Evmeto.AutomationPortal.Api.Permission;
using Evmeto.AutomationPortal.Api.Persistence.Repository;
using Evmeto.AutomationPortal.Api.Service.Auth;
using Evmeto.AutomationPortal.Api.Service.Config;
using Evmeto.AutomationPortal.Api.Service.CustomQuery;
using Evmeto.AutomationPortal.Api.Service.DbConnection;
using Evmeto.AutomationPortal.Api.Service.DbQuery;
using Evmeto.AutomationPortal.Api.Service.Favorite;
using Evmeto.AutomationPortal.Api.Service.Feedback;
using Evmeto.AutomationPortal.Api.Service.Field;
using Evmeto.AutomationPortal.Api.Service.FileContent;
using Evmeto.AutomationPortal.Api.Service.IntegrationTrigger;
using Evmeto.AutomationPortal.Api.Service.License;
using Evmeto.AutomationPortal.Api.Service.List;
using Evmeto.AutomationPortal.Api.Service.Log;
using Evmeto.AutomationPortal.Api.Service.Maintenance;
using Evmeto.AutomationPortal.Api.Service.Offering;
using Evmeto.AutomationPortal.Api.Service.Request;
using Evmeto.AutomationPortal.Api.Service.Reports;
using Evmeto.AutomationPortal.Api.Service.RequestStats;
using Evmeto.AutomationPortal.Api.Service.Search;
using Evmeto.AutomationPortal.Api.Service.Service;
using Evmeto.AutomationPortal.Api.Service.User;
using Evmeto.AutomationPortal.Api.Service.WebhookIntegration;
using Evmeto.AutomationPortal.Api.Service.Wiki;
using Evmeto.AutomationPortal.Common.Json;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Evmeto.AutomationPortal.Common.WebProxy;
using Evmeto.Management.Common.DotNet.Licensing.Validator;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MR.AspNetCore.Pagination;

namespace Evmeto.AutomationPortal.Api
{
    /// <summary>
    /// Marks the class as Windows-only for the platform compatibility analyzer, so Windows-specific
    /// calls reached from here do not raise analyzer warnings.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // Runs before any registration and queries the database directly, outside dependency
            // injection and EF Core, so the connection string must already be usable at startup.
            ConfigureProxy(Configuration);

            // The configuration lambda adds nothing, so all maps come from the profiles AutoMapper
            // finds by scanning this assembly.
            services.AddAutoMapper(cfg =>
            {
            }, typeof(Startup).Assembly);

            services.AddPortalAuthentication(Configuration);

            // Resources leave a field null when it is not sent, so non-nullable reference types are not implicitly required.
            services.AddControllers(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true)
                .AddJsonOptions(opt =>
                {
                    opt.JsonSerializerOptions.Converters.Add(new JsonDateTimeConverter());
                    // IgnoreCycles writes null for an object already on the current serialization
                    // path rather than throwing, which matters for entities whose navigation
                    // properties point back at each other.
                    opt.JsonSerializerOptions.ReferenceHandler = ReferenceHandler.IgnoreCycles;
                })
                .ConfigureApiBehaviorOptions(opt =>
                {
                    // Replaces the default problem-details 400 response with an ErrorResource;
                    // each error under each key becomes one string from
                    // Resources.ValidationFailed, with the key as {0} and the message as {1}, so
                    // key "Name" with two errors yields two strings.
                    opt.InvalidModelStateResponseFactory = context =>
                    {
                        var errors = context.ModelState.Keys
                            .SelectMany(key => context.ModelState[key]?.Errors.Select(x => string.Format(Resources.ValidationFailed, key, x.ErrorMessage)))
                            .ToList();
                        var result = new BadRequestObjectResult(new Resource.ErrorResource(errors));
                        // Restricting the content type makes the error body serialize as JSON
                        // whatever the client's Accept header asks for.
                        result.ContentTypes.Add("application/json");

                        return result;
                    };
                });

            services.AddApiVersioning(setup =>
                    {
                        setup.DefaultApiVersion = new ApiVersion(2, 0);
                        // A request that names no version is served as 2.0, and ReportApiVersions
                        // adds headers listing the supported and deprecated versions.
                        setup.AssumeDefaultVersionWhenUnspecified = true;
                        setup.ReportApiVersions = true;
                    })
                    .AddApiExplorer(setup =>
                    {
                        // The 'v' literal plus major, optional minor and optional status names
                        // groups such as "v2" for version 2.0.
                        setup.GroupNameFormat = "'v'VVV";
                        // The version also names the group of controllers that set their own group name.
                        setup.FormatGroupName = (groupName, apiVersion) => apiVersion;
                        // Replaces the version route parameter in explored URLs with the concrete
                        // version, so documentation shows paths like v2 instead of a placeholder.
                        setup.SubstituteApiVersionInUrl = true;
                    });

            services.AddPagination(c =>
            {
                // Clients page with query strings such as page.size=20&page.after=<cursor>, and
                // CanChangeSizeFromQuery lets them override the default page size.
                c.PageSizeQueryParameterName = "page.size";
                c.FirstQueryParameterName = "page.first";
                c.BeforeQueryParameterName = "page.before";
                c.AfterQueryParameterName = "page.after";
                c.LastQueryParameterName = "page.last";
                c.CanChangeSizeFromQuery = true;
            });

            // Add Swagger services based on appsettings
            if (Configuration.GetValue<bool>("Swagger:Enabled"))
            {
                services.AddSwaggerDocumentation(Configuration);
            }

            services.AddHealthChecks();
            services.AddHttpContextAccessor();
            // Registered even when Swagger is disabled; like any options configurator it does
            // nothing unless something resolves the options it configures.
            services.ConfigureOptions<ConfigureSwaggerOptions>();

            // Both the context and its options are scoped, so each request gets its own
            // AppDbContext, and the protected virtual method below lets a subclass change the
            // provider.
            services.AddDbContext<AppDbContext>(ConfigureDbContextOptions, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

            // Scoped registrations are created once per request scope, so every component resolved
            // in the same request that takes AppDbContext receives the same instance.
            services.AddScoped<IModelSerializer, ModelSerializer>();
            services.AddScoped<IUnitOfWork, UnitOfWork>();
            services.AddScoped<IConfigSettingsRepository, ConfigSettingsRepository>();
            services.AddScoped<IDbConnectionRepository, DbConnectionRepository>();
            services.AddScoped<IDbQueryRepository, DbQueryRepository>();
            services.AddScoped<IFavoriteRepository, FavoriteRepository>();
            services.AddScoped<IFeedbackRepository, FeedbackRepository>();
            services.AddScoped<IFieldRepository, FieldRepository>();
            services.AddScoped<IFileContentRepository, FileContentRepository>();
            services.AddScoped<IListRepository, ListRepository>();
            services.AddScoped<ILogRepository, LogRepository>();
            services.AddScoped<IMaintenanceRepository, MaintenanceRepository>();
            services.AddScoped<IOfferingRepository, OfferingRepository>();
            services.AddScoped<IOfferingIntegrationTriggerRepository, OfferingIntegrationTriggerRepository>();
            services.AddScoped<IRequestRepository, RequestRepository>();
            services.AddScoped<IRequestAttachmentRepository, RequestAttachmentRepository>();
            services.AddScoped<IRequestStatsRepository, RequestStatsRepository>();
            services.AddScoped<IRootIntegrationTriggerRepository, RootIntegrationTriggerRepository>();
            services.AddScoped<ISearchRepository, SearchRepository>();
            services.AddScoped<IServiceRepository, ServiceRepository>();
            services.AddScoped<IServiceIntegrationTriggerRepository, ServiceIntegrationTriggerRepository>();
            services.AddScoped<IWebhookIntegrationRepository, WebhookIntegrationRepository>();
            services.AddScoped<IWikiItemRepository, WikiItemRepository>();

            services.AddScoped<IAuthSvc, AuthSvc>();
            services.AddScoped<IConfigSettingsSvc, ConfigSettingsSvc>();
            services.AddScoped<ICustomQuerySvc, CustomQuerySvc>();
            services.AddScoped<IDbConnectionSvc, DbConnectionSvc>();
            services.AddScoped<IDbQuerySvc, DbQuerySvc>();
            services.AddScoped<IFavoriteSvc, FavoriteSvc>();
            services.AddScoped<IFeedbackSvc, FeedbackSvc>();
            services.AddScoped<IFieldSvc, FieldSvc>();
            services.AddScoped<IFileContentSvc, FileContentSvc>();
            services.AddScoped<IFolderIntegrationTriggerSvc, FolderIntegrationTriggerSvc>();
            services.AddScoped<ILicenseSvc, LicenseSvc>();
            services.AddScoped<IListSvc, ListSvc>();
            services.AddScoped<ILogSvc, LogSvc>();
            services.AddScoped<IMaintenanceSvc, MaintenanceSvc>();
            services.AddScoped<IOfferingSvc, OfferingSvc>();
            services.AddScoped<IOfferingIntegrationTriggerSvc, OfferingIntegrationTriggerSvc>();
            services.AddScoped<IPermissionSvc, PermissionSvc>();
            services.AddScoped<IRequestSvc, RequestSvc>();
            services.AddScoped<IRequestAttachmentSvc, RequestAttachmentSvc>();
            services.AddScoped<IReportsSvc, ReportsSvc>();
            services.AddScoped<IRequestStatsSvc, RequestStatsSvc>();
            services.AddScoped<IRootIntegrationTriggerSvc, RootIntegrationTriggerSvc>();
            services.AddScoped<ISearchSvc, SearchSvc>();
            services.AddScoped<IServiceSvc, ServiceSvc>();
            services.AddScoped<IServiceIntegrationTriggerSvc, ServiceIntegrationTriggerSvc>();
            services.AddScoped<IUserGroupSvc, UserGroupSvc>();
            services.AddScoped<IWebhookIntegrationSvc, WebhookIntegrationSvc>();
            services.AddScoped<IWikiItemSvc, WikiItemSvc>();

            // A singleton is created once from the root provider, so it must not depend on any of
            // the scoped repositories or services registered above.
            services.AddSingleton<IPortalLicenseValidator, PortalLicenseValidator>();

            services.AddMemoryCache();
            services.AddGroupUserCache(Configuration);
        }

        private static void ConfigureProxy(IConfiguration configuration)
        {
            var connectionString = configuration.GetConnectionString("PortalConnection");
            var dbClient = new DatabaseClient(connectionString);
            var proxySettings = dbClient.GetProxySettings();

            // An empty or whitespace URL leaves HttpClient.DefaultProxy untouched, so the
            // platform's default proxy behaviour stays in effect.
            if (string.IsNullOrWhiteSpace(proxySettings.Url))
            {
                return;
            }

            var webProxy = WebProxyFactory.CreateWebProxy(proxySettings);

            // HttpClient.DefaultProxy is static and process-wide; it applies to every handler that
            // uses the default proxy rather than setting its own.
            HttpClient.DefaultProxy = webProxy;
        }

        protected virtual void ConfigureDbContextOptions(DbContextOptionsBuilder options)
        {
            // Same connection string as the proxy lookup, so both read the same database.
            options.UseSqlServer(Configuration.GetConnectionString("PortalConnection"));
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IApiVersionDescriptionProvider provider)
        {
            // Moves a leading /api out of the request path into PathBase, so routes and the health
            // check match without it; for example /api/v2 is handled as /v2.
            app.UsePathBase("/api");

            if (env.IsDevelopment())
            {
                // Detailed exception pages are shown only in the Development environment.
                app.UseDeveloperExceptionPage();
            }

            app.UseHttpsRedirection();
            
            // Configure Swagger UI
            if (Configuration.GetValue<bool>("Swagger:Enabled"))
            {
                app.UseSwaggerDocumentation(Configuration, provider);
            }            

            // Routing must come before authentication and authorization so endpoint metadata such
            // as authorization attributes is known when they run, and authentication must precede
            // authorization so the user is set before policies are checked.
            app.UseRouting();
            app.UseStaticFiles();
            app.UseAuthentication();
            app.UseAuthorization();
            // Placed after authentication and authorization, so it runs only for requests that get
            // past them and before any endpoint executes.
            app.UseLicensing();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                // With the path base applied, the health check answers at /api/v2 as well as /v2.
                endpoints.MapHealthChecks("/v2");
            });
        }
    }
}
