namespace Evmeto.AutomationPortal.Db.Cmd.SetProxy.Az;

/// <summary>
/// The SetProxy command (Azure): writes the given proxy settings, or resets them all.
/// </summary>
public static class SetProxyAzCmd
{
    public static void Run(SetProxyAzArgs args, IConfigLogger logger)
    {
        new SetProxyAz(new SetProxyAzParams(args), logger).SetProxy();
    }
}
