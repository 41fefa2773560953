/*
 * Reads proxy settings through the Azure connection-string factory built from the Az parameters.
 */
namespace Evmeto.AutomationPortal.Db
{
    public class GetProxyAz : GetProxyBase
    {
        public GetProxyAz(IGetProxyAzParams @params, IConfigLogger logger) : base(@params, new ConnectionStrFactoryAz(@params), logger)
        {
        }
    }
}
