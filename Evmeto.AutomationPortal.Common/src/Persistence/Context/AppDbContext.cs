/*
 * Configures an Entity Framework Core model for the portal's domain entities, one set per entity
 * type, with conventions that fix table names, identifier defaults and how DateTime values are
 * read. EF Core calls ConfigureConventions before OnModelCreating when it builds the model. Inside
 * OnModelCreating, the configuration classes in this assembly run first, and the explicit calls
 * that follow can then overwrite what they set. Every DateTime value read back is marked as UTC by
 * the nested converter, whichever entity it belongs to.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Evmeto.AutomationPortal.Common.Persistence.Context
{
    /// <summary>
    /// Each DbSet property below adds its entity type to the model, and OnModelCreating expects
    /// those types to be present when it looks them up by type.
    /// </summary>
    public class AppDbContext : DbContext
    {
        /// <summary>
        /// The context has no parameterless constructor, so whoever creates it must supply options
        /// that carry the database provider and connection.
        /// </summary>
        public AppDbContext(DbContextOptions<AppDbContext> options)
          : base(options)
        {
        }

        /// <summary>
        /// EF Core assigns these set properties when the context is constructed. By convention the
        /// property name, such as the plural DatabaseConnections, is the default table name until
        /// OnModelCreating overrides it.
        /// </summary>
        public DbSet<ConfigSettings> ConfigSettings { get; set; }
        public DbSet<DatabaseConnection> DatabaseConnections { get; set; }
        public DbSet<Favorite> Favorites { get; set; }
        public DbSet<Feedback> Feedback { get; set; }
        public DbSet<Field> Fields { get; set; }
        public DbSet<FieldParameter> FieldParameters { get; set; }
        public DbSet<FileContent> FileContent { get; set; }
        public DbSet<IntegrationTask> IntegrationTasks { get; set; }
        public DbSet<List> Lists { get; set; }
        public DbSet<ListValue> ListValues { get; set; }
        public DbSet<Log> Logs { get; set; }
        public DbSet<Offering> Offerings { get; set; }
        public DbSet<OfferingIntegrationTrigger> OfferingIntegrationTriggers { get; set; }
        public DbSet<OfferingMarkdown> OfferingMarkdowns { get; set; }
        public DbSet<Request> Requests { get; set; }
        public DbSet<RequestAttachment> RequestAttachments { get; set; }
        public DbSet<RequestHistory> RequestHistories { get; set; }
        public DbSet<RequestSlaReport> RequestSlaReports { get; set; }
        public DbSet<RequestState> RequestStates { get; set; }
        public DbSet<RootIntegrationTrigger> RootIntegrationTriggers { get; set; }
        public DbSet<Query> Queries { get; set; }
        public DbSet<QueryOutput> QueryOutputs { get; set; }
        public DbSet<QueryParameter> QueryParameters { get; set; }
        /// <summary>
        /// SecureRequestData gets no SetTableName call in OnModelCreating, so its table name comes
        /// from a configuration class or from this property's name.
        /// </summary>
        public DbSet<SecureRequestData> SecureRequestData { get; set; }
        public DbSet<Service> Services { get; set; }
        public DbSet<ServiceIntegrationTrigger> ServiceIntegrationTriggers { get; set; }
        public DbSet<WebhookIntegration> WebhookIntegrations { get; set; }
        public DbSet<WebhookIntegrationHeader> WebhookIntegrationHeaders { get; set; }
        public DbSet<WikiItem> WikiItems { get; set; }

        /// <summary>
        /// The base call runs first, then configuration classes from this assembly, and only then
        /// the explicit table names and defaults below, so those later calls win over anything set
        /// earlier.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder builder)
        {
            // Running the base implementation first keeps any model setup it does from overwriting
            // the calls that follow.
            base.OnModelCreating(builder);

            // Only IEntityTypeConfiguration classes in the assembly that contains this context are
            // applied here. Configuration classes in any other assembly are not found.
            builder.ApplyConfigurationsFromAssembly(Assembly.GetExecutingAssembly());

            // Map each entity type to a singular table name
            builder.Model.FindEntityType(typeof(ConfigSettings)).SetTableName(nameof(ConfigSettings));
            // FindEntityType returns null for a type outside the model, and the chained
            // SetTableName would then throw while the model is built. A type therefore has to stay
            // in the model for as long as its line is here. For example, the DbSet name
            // DatabaseConnections becomes the table DatabaseConnection.
            builder.Model.FindEntityType(typeof(DatabaseConnection)).SetTableName(nameof(DatabaseConnection));
            // This table name differs from the class name, so keep it in step with the schema when
            // renaming.
            builder.Model.FindEntityType(typeof(Favorite)).SetTableName("Favourite");
            builder.Model.FindEntityType(typeof(Feedback)).SetTableName(nameof(Feedback));
            builder.Model.FindEntityType(typeof(Field)).SetTableName(nameof(Field));
            builder.Model.FindEntityType(typeof(FieldParameter)).SetTableName(nameof(FieldParameter));
            builder.Model.FindEntityType(typeof(FileContent)).SetTableName(nameof(FileContent));
            builder.Model.FindEntityType(typeof(IntegrationTask)).SetTableName(nameof(IntegrationTask));
            builder.Model.FindEntityType(typeof(List)).SetTableName(nameof(List));
            builder.Model.FindEntityType(typeof(ListValue)).SetTableName(nameof(ListValue));
            builder.Model.FindEntityType(typeof(Log)).SetTableName(nameof(Log));
            builder.Model.FindEntityType(typeof(Offering)).SetTableName(nameof(Offering));
            builder.Model.FindEntityType(typeof(OfferingIntegrationTrigger)).SetTableName(nameof(OfferingIntegrationTrigger));
            builder.Model.FindEntityType(typeof(OfferingMarkdown)).SetTableName(nameof(OfferingMarkdown));
            builder.Model.FindEntityType(typeof(Query)).SetTableName(nameof(Query));
            builder.Model.FindEntityType(typeof(QueryOutput)).SetTableName(nameof(QueryOutput));
            builder.Model.FindEntityType(typeof(QueryParameter)).SetTableName(nameof(QueryParameter));
            builder.Model.FindEntityType(typeof(Request)).SetTableName(nameof(Request));
            builder.Model.FindEntityType(typeof(RequestAttachment)).SetTableName(nameof(RequestAttachment));
            builder.Model.FindEntityType(typeof(RequestHistory)).SetTableName(nameof(RequestHistory));
            builder.Model.FindEntityType(typeof(RequestSlaReport)).SetTableName(nameof(RequestSlaReport));
            builder.Model.FindEntityType(typeof(RequestState)).SetTableName(nameof(RequestState));
            builder.Model.FindEntityType(typeof(RootIntegrationTrigger)).SetTableName(nameof(RootIntegrationTrigger));
            builder.Model.FindEntityType(typeof(Service)).SetTableName(nameof(Service));
            builder.Model.FindEntityType(typeof(ServiceIntegrationTrigger)).SetTableName(nameof(ServiceIntegrationTrigger));
            builder.Model.FindEntityType(typeof(WebhookIntegration)).SetTableName(nameof(WebhookIntegration));
            builder.Model.FindEntityType(typeof(WebhookIntegrationHeader)).SetTableName(nameof(WebhookIntegrationHeader));
            // These names are set after ApplyConfigurationsFromAssembly, so a table name given in
            // a configuration class for any of these types is replaced here.
            builder.Model.FindEntityType(typeof(WikiItem)).SetTableName(nameof(WikiItem));

            // Let the database generate unique identifiers by default
            builder.Entity<DatabaseConnection>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            // newid() is a SQL Server function, so these defaults tie the schema to that provider.
            // When an entity is added with UniqueId still at its CLR default, EF Core leaves the
            // column out of the INSERT and reads back the value the database generates. A value
            // the caller has already set is sent as it is.
            builder.Entity<Favorite>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<Feedback>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<Field>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<FieldParameter>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<List>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<ListValue>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<Log>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<Offering>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<OfferingIntegrationTrigger>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<OfferingMarkdown>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<Query>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<QueryOutput>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<QueryParameter>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<Request>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<RequestHistory>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<RootIntegrationTrigger>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<SecureRequestData>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<Service>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<ServiceIntegrationTrigger>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<WebhookIntegration>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<WebhookIntegrationHeader>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
            // ConfigSettings, FileContent, IntegrationTask, RequestAttachment and RequestSlaReport
            // get no UniqueId default from this method.
            builder.Entity<WikiItem>().Property(e => e.UniqueId).HasDefaultValueSql("newid()");
        }

        /// <summary>
        /// Every DateTime property in the model gets this conversion by convention, so individual
        /// entity configurations need not repeat it.
        /// </summary>
        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            // Ensure any datetime values coming back from the database are correctly marked as UTC
            configurationBuilder.Properties<DateTime>()
                .HaveConversion<UtcDateTimeValueConverter>();
        }

        /// <summary>
        /// Values are written unchanged and only their Kind is changed on read. A local time saved
        /// by mistake comes back labelled UTC with the same clock value, so callers must store UTC.
        /// </summary>
        private class UtcDateTimeValueConverter : ValueConverter<DateTime, DateTime>
        {
            /// <summary>
            /// The first expression runs on write and passes the value through unchanged. The
            /// second runs on read and only relabels the Kind. For example, a stored 09:30 comes
            /// back as 09:30 with Kind Utc, and it is not shifted by any time zone offset.
            /// </summary>
            public UtcDateTimeValueConverter()
                : base(v => v, v => DateTime.SpecifyKind(v, DateTimeKind.Utc))
            {
            }
        }
    }
}
