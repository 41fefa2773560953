namespace Evmeto.AutomationPortal.Db.Cmd.SetProxy.OnPrem;

/// <summary>
/// The SetProxy command (on-prem): writes the given proxy settings, or resets them all.
/// </summary>
public static class SetProxyOnPremCmd
{
    public static void Run(SetProxyOnPremArgs args, IConfigLogger logger)
    {
        new SetProxyOnPrem(new SetProxyOnPremParams(args), logger).SetProxy();
    }
}
