namespace Evmeto.AutomationPortal.Db;

/// <summary>
/// Windows certificate store that holds the column master key certificate. The name goes into the
/// key path "&lt;store&gt;/My/&lt;thumbprint&gt;" and to the PowerShell scripts as -CertStore.
/// </summary>
public enum CertStoreEnum
{
    CurrentUser,
    LocalMachine
}
