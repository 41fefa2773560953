/*
 * Base for role-group writers. It builds a DbUtils from the factory's management connection string
 * and exposes it to subclasses, which implement SetRoleGroups.
 */
using EnsureThat;

namespace Evmeto.AutomationPortal.Db
{
    public abstract class SetRoleGroupsBase : ConfigBase, IDbSetRoleGroups
    {
        protected SetRoleGroupsBase(IConnectionStrFactory connectionStrFactory, IConfigLogger logger) : base(logger)
        {
            EnsureArg.IsNotNull(connectionStrFactory, nameof(connectionStrFactory));

            DbManager = new DbUtils(connectionStrFactory.ManageDbConnectionStr);
        }

        protected IDbUtils DbManager { get; }

        public abstract void SetRoleGroups();
    }
}
