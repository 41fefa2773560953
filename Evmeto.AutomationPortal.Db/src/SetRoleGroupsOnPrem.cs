using System;

namespace Evmeto.AutomationPortal.Db
{
    public class SetRoleGroupsOnPrem : SetRoleGroupsBase
    {
        private readonly ISetRoleGroupsOnPremParams _params;

        /// <summary>
        /// The connection string factory reads the same params object that is stored below.
        /// </summary>
        public SetRoleGroupsOnPrem(ISetRoleGroupsOnPremParams @params, IConfigLogger logger) : base(new ConnectionStrFactoryOnPrem(@params), logger)
        {
            _params = @params;
        }

        public override void SetRoleGroups()
        {
            LogInfo("Checking DB connection...");
            DbManager.CheckConnection();

            // Check authentication mode in API appSettings.json
            var configReader = new AppSettingsConfig(_params.AppSettingsApiPath);
            // Mode is read from the API's appSettings.json at AppSettingsApiPath.
            var authMode = configReader.GetAuthMode();

            if (authMode != AuthModes.WindowsAuth)
            {
                // Any mode other than WindowsAuth returns silently with no change and no
                // completion message.
                return;
            }

            // Validate admin group is provided
            if (string.IsNullOrWhiteSpace(_params.AdminGroup))
            {
                // Throws, unlike the proxy checks, which log and return.
                throw new ApplicationException("Admin group must be provided for Windows Authentication mode.");
            }

            Logger.LogInfo("Configuring on-prem admin group...");
            // Only the admin group is written; the other groups are not set here. The API splits
            // the stored groups on ';', so the comma separated groups are stored that way.
            DbManager.SetRoleGroups(_params.AdminGroup.Replace(',', ';'));

            LogInfo("Completed successfully.");
        }
    }
}
