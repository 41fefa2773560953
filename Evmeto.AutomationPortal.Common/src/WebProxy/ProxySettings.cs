/*
 * Carries a proxy address, optional credentials and a bypass list as plain values for building a
 * web proxy.
 */
namespace Evmeto.AutomationPortal.Common.WebProxy
{
    public class ProxySettings
    {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public string BypassList { get; set; }
    }
}
