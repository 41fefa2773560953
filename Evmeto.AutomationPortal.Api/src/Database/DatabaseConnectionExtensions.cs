/*
 * Builds a SQL Server connection string from stored connection settings. Encryption is always
 * mandatory, and the authentication keys are set by the connection's authentication type.
 */
namespace Evmeto.AutomationPortal.Api.Database;

using Microsoft.Data.SqlClient;
using Evmeto.AutomationPortal.Common.Domain.Model;

public static class DatabaseConnectionExtensions
{
    public static string GetConnectionString(this DatabaseConnection dbConnection)
    {
        SqlConnectionStringBuilder builder = new()
        {
            DataSource = dbConnection.DataSource,
            InitialCatalog = dbConnection.InitialCatalog,
            Encrypt = SqlConnectionEncryptOption.Mandatory,
        };

        if (dbConnection.AuthenticationType == SqlAuthenticationType.SqlAuthentication)
        {
            // SQL logins put the user name and password into the connection string itself.
            builder.IntegratedSecurity = false;
            builder.UserID = dbConnection.UserId;
            builder.Password = dbConnection.Password;
        }
        else if (dbConnection.AuthenticationType == SqlAuthenticationType.WindowsAuthentication)
        {
            builder.IntegratedSecurity = true;
        }
        else if (dbConnection.AuthenticationType == SqlAuthenticationType.ManagedIdentity)
        {
            // The default Entra credential chain picks the identity. It uses the given UserId when
            // one is set and its own default when UserId is empty.
            builder.Authentication = SqlAuthenticationMethod.ActiveDirectoryDefault;
            if (!string.IsNullOrEmpty(dbConnection.UserId)) //User Assigned
            {
                builder.UserID = dbConnection.UserId;
            }
        }

        // Any other authentication value leaves only server, database and encryption set.
        return builder.ConnectionString;
    }
}
