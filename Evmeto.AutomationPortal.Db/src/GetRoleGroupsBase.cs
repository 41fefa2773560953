/*
 * Reads the four role groups through a DbUtils that the constructor builds from the factory's
 * ManageDbConnectionStr. GetRoleGroups checks the connection first, then reads the groups, logs
 * each one and returns the same object. Subclasses choose the factory.
 */
using EnsureThat;

namespace Evmeto.AutomationPortal.Db
{
    public abstract class GetRoleGroupsBase : ConfigBase, IGetRoleGroups
    {
        private readonly IDbUtils _dbManager;

        protected GetRoleGroupsBase(IConnectionStrFactory connectionStrFactory, IConfigLogger logger) : base(logger)
        {
            EnsureArg.IsNotNull(connectionStrFactory, nameof(connectionStrFactory));

            _dbManager = new DbUtils(connectionStrFactory.ManageDbConnectionStr);
        }

        public RoleGroups GetRoleGroups()
        {
            LogInfo("Checking DB connection...");
            _dbManager.CheckConnection();

            LogInfo("Retrieving role groups...");
            var roleGroups = _dbManager.GetRoleGroups();

            LogInfo("Role groups:");
            // A null group logs "(not set)", while an empty string logs as a blank value.
            LogInfo("  Admin Group: " + (roleGroups.AdminGroup ?? "(not set)"));
            LogInfo("  Operator Group: " + (roleGroups.OperatorGroup ?? "(not set)"));
            LogInfo("  Dev Group: " + (roleGroups.DevGroup ?? "(not set)"));
            LogInfo("  Reporting Group: " + (roleGroups.ReportingGroup ?? "(not set)"));

            LogInfo("Completed successfully.");
            return roleGroups;
        }
    }
}
