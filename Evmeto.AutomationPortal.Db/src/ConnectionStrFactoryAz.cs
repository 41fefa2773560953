using System.Collections.Generic;
using EnsureThat;
using Microsoft.Data.SqlClient;

namespace Evmeto.AutomationPortal.Db;

/// <summary>
/// Azure connection strings: the utility prompts for an Azure sign-in, and the portal signs in as
/// its managed identity (a client ID selects a user assigned identity).
/// </summary>
public class ConnectionStrFactoryAz : IConnectionStrFactory
{
    private readonly IDbConfigAzBaseParams _params;

    public ConnectionStrFactoryAz(IDbConfigAzBaseParams @params)
    {
        EnsureArg.IsNotNull(@params, nameof(@params));
        _params = @params;
    }

    public string CreateDbConnectionStr => ConnectionString.Build(BuildParams("master", SqlAuthenticationMethod.ActiveDirectoryInteractive));

    public string ManageDbConnectionStr => ConnectionString.Build(BuildParams(_params.DbName, SqlAuthenticationMethod.ActiveDirectoryInteractive));

    /// <summary>
    /// Column encryption is enabled so the portal can read the encrypted columns.
    /// </summary>
    public string PortalDbConnectionStr
    {
        get
        {
            var @params = BuildParams(_params.DbName, SqlAuthenticationMethod.ActiveDirectoryManagedIdentity);
            if (!string.IsNullOrEmpty(_params.ManagedIdentityClientId))
            {
                @params[nameof(SqlConnectionStringBuilder.UserID)] = _params.ManagedIdentityClientId;
            }

            @params[nameof(SqlConnectionStringBuilder.ColumnEncryptionSetting)] = nameof(SqlConnectionColumnEncryptionSetting.Enabled);
            return ConnectionString.Build(@params);
        }
    }

    private Dictionary<string, object> BuildParams(string initialCatalog, SqlAuthenticationMethod authentication)
    {
        return new Dictionary<string, object>
        {
            ["Host"] = _params.Host,
            ["Port"] = _params.Port,
            ["InitialCatalog"] = initialCatalog,
            [nameof(SqlConnectionStringBuilder.Authentication)] = authentication.ToString(),
            [nameof(SqlConnectionStringBuilder.Encrypt)] = _params.Encrypt,
            [nameof(SqlConnectionStringBuilder.TrustServerCertificate)] = _params.TrustServerCert,
        };
    }
}
