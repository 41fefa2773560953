using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource;

/// <summary>
///     Describes the properties of a database connection object
/// </summary>
public class DbConnectionResource : ObjectResourceBase
{
    /// <summary>Gets or sets the database connection name.</summary>
    public string Name { get; set; }

    /// <summary>Gets or sets the database connection description.</summary>
    public string Description { get; set; }

    /// <summary>Gets or sets the owner of the database connection.</summary>
    public string Owner { get; set; }

    /// <summary>Gets or sets a value indicating whether the database connection has been deleted.</summary>
    public bool Deleted { get; set; }

    /// <summary>Gets or sets the data source (server name).</summary>
    public string DataSource { get; set; }

    /// <summary>Gets or sets the initial catalog (database name).</summary>
    public string InitialCatalog { get; set; }

    /// <summary>Gets or sets the SQL authentication type.</summary>
    public SqlAuthenticationType AuthenticationType { get; set; }

    /// <summary>Gets or sets the user ID for SQL authentication.</summary>
    public string UserId { get; set; }

    /// <summary>Gets or sets a value indicating whether to trust the server certificate.</summary>
    public bool TrustServerCert { get; set; }

    /// <summary>Gets or sets a value indicating whether column encryption is enabled.</summary>
    public bool ColumnEncryption { get; set; }

    /// <summary>Gets or sets a value indicating whether this connection is in use.</summary>
    public bool InUse { get; set; }

    /// <summary>Gets or sets the collection of queries (by ID and name) that use this connection.</summary>
    public ICollection<QueryLinkResource> QueryLinks { get; set; }
}
