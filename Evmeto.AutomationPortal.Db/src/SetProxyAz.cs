/*
 * Writes proxy settings through the Azure connection-string factory built from the Az parameters.
 */
namespace Evmeto.AutomationPortal.Db
{
    public class SetProxyAz : SetProxyBase
    {
        public SetProxyAz(ISetProxyAzParams @params, IConfigLogger logger) : base(@params, new ConnectionStrFactoryAz(@params), logger)
        {
        }
    }
}
