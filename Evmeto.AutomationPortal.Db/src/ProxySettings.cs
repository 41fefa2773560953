/*
 * Proxy values returned by IDbUtils.GetProxy, which exposes the password only as a flag that says
 * whether it is null.
 */
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Db
{
    public class ProxySettings
    {
        public string Url { get; set; }

        public string Username { get; set; }

        public bool NullPassword { get; set; }

        public bool UseDefaultCredentials { get; set; }

        public List<string> BypassList { get; set; } = new List<string>();
    }
}
