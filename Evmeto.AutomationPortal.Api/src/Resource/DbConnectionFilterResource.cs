using Microsoft.AspNetCore.Mvc;

using Evmeto.AutomationPortal.Api.Domain.Query;

namespace Evmeto.AutomationPortal.Api.Resource;

/// <summary>
///     Describes how to filter <see cref="DbConnectionResource" /> objects
/// </summary>
public class DbConnectionFilterResource : ObjectFilterResourceBase
{
    /// <summary>Gets or sets the filter on description.</summary>
    [FromQuery(Name = "description")]
    public StringFilter Description { get; set; }

    /// <summary>Gets or sets the filter on name.</summary>
    [FromQuery(Name = "name")]
    public StringFilter Name { get; set; }

    /// <summary>Gets or sets the filter on owner.</summary>
    [FromQuery(Name = "owner")]
    public StringFilter Owner { get; set; }

    /// <summary>Gets or sets the filter on data source.</summary>
    [FromQuery(Name = "datasource")]
    public StringFilter DataSource { get; set; }

    /// <summary>Gets or sets the filter on initial catalog.</summary>
    [FromQuery(Name = "initialcatalog")]
    public StringFilter InitialCatalog { get; set; }

    /// <summary>Gets or sets the filter on authentication type.</summary>
    [FromQuery(Name = "authenticationtype")]
    public AuthenticationTypeFilter AuthenticationType { get; set; }

    /// <summary>Gets or sets the filter on trust server cert.</summary>
    [FromQuery(Name = "trustServerCert")]
    public BoolFilter TrustServerCert { get; set; }

    /// <summary>Gets or sets the filter on column encryption.</summary>
    [FromQuery(Name = "columnEncryption")]
    public BoolFilter ColumnEncryption { get; set; }
}
