/*
 * Writes proxy settings through the on-prem connection-string factory built from the OnPrem
 * parameters.
 */
namespace Evmeto.AutomationPortal.Db
{
    public class SetProxyOnPrem : SetProxyBase
    {
        public SetProxyOnPrem(ISetProxyOnPremParams @params, IConfigLogger logger) : base(@params, new ConnectionStrFactoryOnPrem(@params), logger)
        {
        }
    }
}
