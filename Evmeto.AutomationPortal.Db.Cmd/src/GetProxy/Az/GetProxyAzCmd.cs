namespace Evmeto.AutomationPortal.Db.Cmd.GetProxy.Az;

/// <summary>
/// The GetProxy command (Azure): logs the proxy settings stored in the database.
/// </summary>
public static class GetProxyAzCmd
{
    public static void Run(GetProxyAzArgs args, IConfigLogger logger)
    {
        new GetProxyAz(new GetProxyAzParams(args), logger).GetProxy();
    }
}
