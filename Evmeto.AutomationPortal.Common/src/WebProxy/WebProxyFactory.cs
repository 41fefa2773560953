using System;
using System.Net;

namespace Evmeto.AutomationPortal.Common.WebProxy
{
    public static class WebProxyFactory
    {
        /// <summary>
        /// Creates a <see cref="System.Net.WebProxy"/> from the specified <see cref="ProxySettings"/>.
        /// </summary>
        /// <param name="proxySettings">The proxy configuration.</param>
        /// <returns>The configured <see cref="System.Net.WebProxy"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="proxySettings"/> is null.</exception>
        public static System.Net.WebProxy CreateWebProxy(ProxySettings proxySettings)
        {
            if (proxySettings == null)
            {
                throw new ArgumentNullException(nameof(proxySettings));
            }

            // The Url is passed to the WebProxy constructor as-is, so a null Url yields a proxy
            // with no address rather than an exception here.
            var webProxy = new System.Net.WebProxy(proxySettings.Url)
            {
                UseDefaultCredentials = proxySettings.UseDefaultCredentials
            };

            // Explicit credentials are attached only when default credentials are off and a
            // username is given; otherwise Password is ignored.
            if (!proxySettings.UseDefaultCredentials && !string.IsNullOrWhiteSpace(proxySettings.Username))
            {
                webProxy.Credentials = new NetworkCredential(proxySettings.Username, proxySettings.Password);
            }

            if (!string.IsNullOrWhiteSpace(proxySettings.BypassList))
            {
                // Normalise comma/semi-colon/newline separated values to a string array.
                var split = proxySettings.BypassList
                    .Split(new[] { ',', ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                webProxy.BypassArrayList.AddRange(split);
            }

            return webProxy;
        }
    }
}
