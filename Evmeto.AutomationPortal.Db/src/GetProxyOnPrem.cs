/*
 * Reads proxy settings through the on-prem connection-string factory built from the OnPrem
 * parameters.
 */
namespace Evmeto.AutomationPortal.Db
{
    public class GetProxyOnPrem : GetProxyBase
    {
        public GetProxyOnPrem(IGetProxyOnPremParams @params, IConfigLogger logger) : base(@params, new ConnectionStrFactoryOnPrem(@params), logger)
        {
        }
    }
}
