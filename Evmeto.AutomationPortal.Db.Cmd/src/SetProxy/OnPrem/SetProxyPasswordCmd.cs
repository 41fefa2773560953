namespace Evmeto.AutomationPortal.Db.Cmd.SetProxy.OnPrem;

/// <summary>
/// The SetProxyPassword command (on-prem): writes the proxy password once it matches its confirmation,
/// or resets it.
/// </summary>
public static class SetProxyPasswordCmd
{
    public static void Run(SetProxyPasswordOnPremArgs args, IConfigLogger logger)
    {
        new SetProxyOnPrem(new SetProxyOnPremParams(args), logger).SetProxyPassword();
    }
}
