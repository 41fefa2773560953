/*
 * On-prem reader of role groups that uses the OnPrem connection-string factory.
 */
namespace Evmeto.AutomationPortal.Db
{
    public class GetRoleGroupsOnPrem : GetRoleGroupsBase
    {
        public GetRoleGroupsOnPrem(IGetRoleGroupsOnPremParams @params, IConfigLogger logger) : base(new ConnectionStrFactoryOnPrem(@params), logger)
        {
        }
    }
}
