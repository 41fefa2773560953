/*
 * Names three ways of authenticating a SQL connection.
 */
namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public enum SqlAuthenticationType
    {
        SqlAuthentication,
        WindowsAuthentication,
        ManagedIdentity
    }
}
