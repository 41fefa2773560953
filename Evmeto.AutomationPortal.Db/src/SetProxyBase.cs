/*
 * Writes the proxy settings or the proxy password through a DbUtils built from the factory's
 * ManageDbConnectionStr, or clears them when Reset is set; subclasses only pick the factory. Both
 * public methods check the connection, then either reset or write, and finish with LogCompletion,
 * which warns that the API application pool and the monitor service must restart before the change
 * applies. SetProxyPassword validates its input before it touches the database.
 */
using EnsureThat;

namespace Evmeto.AutomationPortal.Db
{
    public abstract class SetProxyBase : ConfigBase, ISetProxy
    {
        private readonly ISetProxyParams _params;
        private readonly IDbUtils _dbManager;

        protected SetProxyBase(ISetProxyParams @params, IConnectionStrFactory connectionStrFactory, IConfigLogger logger) : base(logger)
        {
            EnsureArg.IsNotNull(@params, nameof(@params));
            EnsureArg.IsNotNull(connectionStrFactory, nameof(connectionStrFactory));

            _params = @params;
            _dbManager = new DbUtils(connectionStrFactory.ManageDbConnectionStr);
        }

        public void SetProxy()
        {
            LogInfo("Checking DB connection...");
            _dbManager.CheckConnection();

            // Reset takes precedence, so every supplied value is ignored and only ResetProxy runs.
            if (_params.Reset)
            {
                LogInfo("Resetting proxy settings...");
                _dbManager.ResetProxy();
            }
            else
            {
                LogInfo("Configuring proxy settings:");
                // Only non-null values are logged, and the password is masked. All five values
                // still go to SetProxy, nulls included.
                if(_params.ProxyUrl != null)
                {
                    LogInfo("  Proxy URL: " + _params.ProxyUrl);
                }

                if(_params.ProxyUsername != null)
                {
                    LogInfo("  Username: " + _params.ProxyUsername);
                }

                if(_params.ProxyPassword != null)
                {
                    LogInfo("  Password: ******");
                }

                if(_params.UseDefaultProxyCredentials.HasValue)
                {
                    LogInfo($"  Use Default Credentials: {_params.UseDefaultProxyCredentials}");
                }

                if(_params.ProxyBypassList != null)
                {
                    LogInfo("  Bypass List: " + _params.ProxyBypassList);
                }

                _dbManager.SetProxy(_params.ProxyUrl, _params.ProxyUsername, _params.ProxyPassword, _params.UseDefaultProxyCredentials, _params.ProxyBypassList);
            }

            LogCompletion();
        }

        public void SetProxyPassword()
        {
            // Validate parameters
            if (!_params.Reset)
            {
                // A whitespace-only password such as "   " is rejected along with null and empty.
                if (string.IsNullOrWhiteSpace(_params.ProxyPassword))
                {
                    LogError("Password must be specified.");
                    return;
                }

                // String inequality is ordinal and case-sensitive, so "Pass" and "pass" count as a
                // mismatch.
                if (_params.ProxyPassword != _params.ProxyPasswordConfirm)
                {
                    LogError("Passwords do not match.");
                    return;
                }
            }

            LogInfo("Checking DB connection...");
            _dbManager.CheckConnection();

            if (_params.Reset)
            {
                LogInfo("Resetting proxy password...");
                _dbManager.ResetProxyPassword();
            }
            else
            {
                LogInfo("Configuring proxy password...");
                _dbManager.SetProxyPassword(_params.ProxyPassword);
            }

            LogCompletion();
        }

        /// <summary>
        /// Both the set and reset paths end here, so the restart warnings appear after a reset too.
        /// </summary>
        private void LogCompletion()
        {
            LogInfo("Completed successfully.");
            LogWarning("***** NOTE: Make sure to recycle the Evmeto Automation Portal API Application Pool in IIS, for the proxy settings to take effect in the portal.   ******");
            LogWarning("***** NOTE: Make sure to restart the Evmeto Automation Monitor Service for the proxy settings to take effect in portal integration webhooks.      ******");
        }
    }
}
