using System.Collections.Generic;
using EnsureThat;
using Microsoft.Data.SqlClient;

namespace Evmeto.AutomationPortal.Db;

/// <summary>
/// On-prem connection strings: the utility signs in as the logged-in domain user, and the portal as
/// its application pool identity, both with integrated security.
/// </summary>
public class ConnectionStrFactoryOnPrem : IConnectionStrFactory
{
    private readonly IDbConfigOnPremBaseParams _params;

    public ConnectionStrFactoryOnPrem(IDbConfigOnPremBaseParams @params)
    {
        EnsureArg.IsNotNull(@params, nameof(@params));
        _params = @params;
    }

    public string CreateDbConnectionStr => ConnectionString.Build(BuildParams("master"));

    public string ManageDbConnectionStr => ConnectionString.Build(BuildParams(_params.DbName));

    /// <summary>
    /// Column encryption is enabled so the portal can read the encrypted columns.
    /// </summary>
    public string PortalDbConnectionStr
    {
        get
        {
            var @params = BuildParams(_params.DbName);
            @params[nameof(SqlConnectionStringBuilder.ColumnEncryptionSetting)] = nameof(SqlConnectionColumnEncryptionSetting.Enabled);
            return ConnectionString.Build(@params);
        }
    }

    private Dictionary<string, object> BuildParams(string initialCatalog)
    {
        return new Dictionary<string, object>
        {
            ["Host"] = _params.Host,
            ["Port"] = _params.Port,
            ["InitialCatalog"] = initialCatalog,
            [nameof(SqlConnectionStringBuilder.IntegratedSecurity)] = true,
            [nameof(SqlConnectionStringBuilder.Encrypt)] = _params.Encrypt,
            [nameof(SqlConnectionStringBuilder.TrustServerCertificate)] = _params.TrustServerCert,
        };
    }
}
