/*
 * Entity Framework Core context that exposes a DbSet for each portal entity and shapes the model
 * in two hooks. ConfigureConventions runs before model building and attaches a converter to every
 * DateTime property. OnModelCreating first applies every IEntityTypeConfiguration found in this
 * assembly, then fixes explicit table names. It also gives each listed entity's UniqueId a SQL
 * Server newid() default, used when no value is supplied on insert.
 */
using Evmeto.AutomationPortal.Api.Domain.Model;
using Microsoft.EntityFrameworkCore;
using System.Reflection;

namespace Evmeto.AutomationPortal.Api.Persistence.Context
{
    public class AppDbContext : DbContext
    {
        public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
        {
        }

        public DbSet<ConfigSettings> ConfigSettings { get; set; }
        public DbSet<Favorite> Favorites { get; set; }
        public DbSet<Field> Fields { get; set; }
        public DbSet<FieldParameter> FieldParameters { get; set; }
        public DbSet<FileContent> FileContent { get; set; }
        public DbSet<List> Lists { get; set; }
        public DbSet<ListValue> ListValues { get; set; }
        public DbSet<Offering> Offerings { get; set; }
        public DbSet<OfferingMarkdown> OfferingMarkdowns { get; set; }
        public DbSet<Request> Requests { get; set; }
        public DbSet<RequestAttachment> RequestAttachments { get; set; }
        public DbSet<RequestHistory> RequestHistories { get; set; }
        public DbSet<RequestState> RequestStates { get; set; }
        public DbSet<Query> Queries { get; set; }
        public DbSet<QueryOutput> QueryOutputs { get; set; }
        public DbSet<QueryParameter> QueryParameters { get; set; }
        public DbSet<SecureRequestData> SecureRequestData { get; set; }
        public DbSet<Service> Services { get; set; }
        public DbSet<WikiItem> WikiItems { get; set; }
        public DbSet<Log> Logs { get; set; }
        public DbSet<DatabaseConnection> DatabaseConnections { get; set; }
        public DbSet<Feedback> Feedback { get; set; }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);
            // These configuration classes run before the SetTableName calls below, so a ToTable
            // set in one of them is overwritten by the later call for the same type.
            builder.ApplyConfigurationsFromAssembly(Assembly.GetExecutingAssembly());

            // Fix table naming
            builder.Model.FindEntityType(typeof(ConfigSettings)).SetTableName("ConfigSettings");
            // FindEntityType returns null for a type that is not in the model, so removing a DbSet
            // or entity here would throw. The table spelling Favourite differs from the class name
            // on purpose. SecureRequestData gets no explicit name and keeps EF's default, taken
            // from its DbSet property name.
            builder.Model.FindEntityType(typeof(Favorite)).SetTableName("Favourite");
            builder.Model.FindEntityType(typeof(Feedback)).SetTableName("Feedback");
            builder.Model.FindEntityType(typeof(Field)).SetTableName("Field");
            builder.Model.FindEntityType(typeof(FieldParameter)).SetTableName("FieldParameter");
            builder.Model.FindEntityType(typeof(FileContent)).SetTableName("FileContent");
            builder.Model.FindEntityType(typeof(List)).SetTableName("List");
            builder.Model.FindEntityType(typeof(ListValue)).SetTableName("ListValue");
            builder.Model.FindEntityType(typeof(Offering)).SetTableName("Offering");
            builder.Model.FindEntityType(typeof(OfferingMarkdown)).SetTableName("OfferingMarkdown");
            builder.Model.FindEntityType(typeof(Query)).SetTableName("Query");
            builder.Model.FindEntityType(typeof(QueryOutput)).SetTableName("QueryOutput");
            builder.Model.FindEntityType(typeof(QueryParameter)).SetTableName("QueryParameter");
            builder.Model.FindEntityType(typeof(Request)).SetTableName("Request");
            builder.Model.FindEntityType(typeof(RequestAttachment)).SetTableName("RequestAttachment");
            builder.Model.FindEntityType(typeof(RequestHistory)).SetTableName("RequestHistory");
            builder.Model.FindEntityType(typeof(RequestState)).SetTableName("RequestState");
            builder.Model.FindEntityType(typeof(Service)).SetTableName("Service");
            builder.Model.FindEntityType(typeof(WikiItem)).SetTableName("WikiItem");
            builder.Model.FindEntityType(typeof(Log)).SetTableName("Log");
            builder.Model.FindEntityType(typeof(DatabaseConnection)).SetTableName("DatabaseConnection");

            // Unique IDs
            builder.Entity<Service>().Property(s => s.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<Offering>().Property(s => s.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<OfferingMarkdown>().Property(s => s.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<Field>().Property(s => s.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<SecureRequestData>().Property(s => s.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<List>().Property(s => s.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<ListValue>().Property(s => s.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<DatabaseConnection>().Property(s => s.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<Query>().Property(s => s.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<QueryParameter>().Property(s => s.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<FieldParameter>().Property(s => s.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<QueryOutput>().Property(s => s.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<WikiItem>().Property(s => s.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<Feedback>().Property(s => s.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<Log>().Property(s => s.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<Request>().Property(s => s.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<RequestHistory>().Property(s => s.UniqueId).HasDefaultValueSql("newid()");
            builder.Entity<Favorite>().Property(s => s.UniqueId).HasDefaultValueSql("newid()");
        }
        /// <summary>
        /// Applies to every DateTime property of every entity, including the ones stored in
        /// datetime columns.
        /// </summary>
        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            configurationBuilder
                .Properties<DateTime>()
                .HaveConversion<UtcValueConverter>();
        }

        /// <summary>
        /// Converts DateTime to DateTime, changing only the Kind tag when reading.
        /// </summary>
        private class UtcValueConverter : Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<DateTime, DateTime>
        {
            /// <summary>
            /// Writes pass values unchanged, so a Local or Unspecified time is stored as-is. Reads
            /// only relabel Kind as Utc without shifting the clock. For example, a stored 10:00
            /// comes back as 10:00 with Kind Utc.
            /// </summary>
            public UtcValueConverter() : base(
            v => v,
            v => DateTime.SpecifyKind(v, DateTimeKind.Utc))
            { }
        }
    }
}
