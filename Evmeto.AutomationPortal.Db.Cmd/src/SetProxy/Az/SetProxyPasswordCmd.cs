namespace Evmeto.AutomationPortal.Db.Cmd.SetProxy.Az;

/// <summary>
/// The SetProxyPassword command (Azure): writes the proxy password once it matches its confirmation,
/// or resets it.
/// </summary>
public static class SetProxyPasswordCmd
{
    public static void Run(SetProxyPasswordAzArgs args, IConfigLogger logger)
    {
        new SetProxyAz(new SetProxyAzParams(args), logger).SetProxyPassword();
    }
}
