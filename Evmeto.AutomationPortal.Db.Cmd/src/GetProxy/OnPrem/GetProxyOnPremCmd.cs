namespace Evmeto.AutomationPortal.Db.Cmd.GetProxy.OnPrem;

/// <summary>
/// The GetProxy command (on-prem): logs the proxy settings stored in the database.
/// </summary>
public static class GetProxyOnPremCmd
{
    public static void Run(GetProxyOnPremArgs args, IConfigLogger logger)
    {
        new GetProxyOnPrem(new GetProxyOnPremParams(args), logger).GetProxy();
    }
}
