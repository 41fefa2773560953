namespace Evmeto.AutomationPortal.Api.Resource;

/// <summary>
///     Describes the properties of a database stored procedure
/// </summary>
public class DbStoredProcedureResource
{
    /// <summary>Gets or sets the stored procedure name.</summary>
    public string Name { get; set; }

    /// <summary>Gets or sets the schema name containing this stored procedure.</summary>
    public string Schema { get; set; }
}
