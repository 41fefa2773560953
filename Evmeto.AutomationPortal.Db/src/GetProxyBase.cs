/*
 * Reads the stored proxy settings and logs them. Az and OnPrem subclasses supply only the
 * connection-string factory. The constructor builds a DbUtils from the factory's
 * ManageDbConnectionStr. GetProxy first checks the connection, then reads the settings and logs
 * each one, using "(not set)" for missing values, and returns the settings.
 */
using EnsureThat;

namespace Evmeto.AutomationPortal.Db
{
    public abstract class GetProxyBase : ConfigBase, IGetProxy
    {
        private readonly IGetProxyParams _params;
        private readonly IDbUtils _dbManager;

        protected GetProxyBase(IGetProxyParams @params, IConnectionStrFactory connectionStrFactory, IConfigLogger logger) : base(logger)
        {
            EnsureArg.IsNotNull(@params, nameof(@params));
            EnsureArg.IsNotNull(connectionStrFactory, nameof(connectionStrFactory));

            _params = @params;
            _dbManager = new DbUtils(connectionStrFactory.ManageDbConnectionStr);
        }

        public ProxySettings GetProxy()
        {
            LogInfo("Checking DB connection...");
            _dbManager.CheckConnection();

            LogInfo("Retrieving proxy settings...");
            var proxySettings = _dbManager.GetProxy();

            LogInfo("Proxy settings:");
            LogInfo("  Proxy URL: " + (proxySettings.Url ?? "(not set)"));
            LogInfo("  Username: " + (proxySettings.Username ?? "(not set)"));
            // ProxySettings carries only a null flag for the password, so the log shows either a
            // mask or "(not set)" and never the value.
            LogInfo("  Password: " + (proxySettings.NullPassword ? "(not set)" : "******"));
            LogInfo($"  Use Default Credentials: {proxySettings.UseDefaultCredentials}");
            // An empty list prints "(not set)", and entries a and b print as "a, b".
            LogInfo("  Bypass List: " + (proxySettings.BypassList.Count == 0 ? "(not set)" : string.Join(", ", proxySettings.BypassList)));

            LogInfo("Completed successfully.");
            return proxySettings;
        }
    }
}
