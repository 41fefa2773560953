/*
 * Sign-in modes for SQL Server: login, Windows integrated, or managed identity.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Model;

public enum SqlAuthenticationType
{
    SqlAuthentication = 0,
    WindowsAuthentication = 1,
    ManagedIdentity = 2,
}
