/*
 * Supplies fixed proxy settings: auto-detected default configuration, no explicit address (port
 * 0), local traffic not bypassed, default authentication and no user name, password or domain.
 */
using BrideVik.Web.Interfaces;

namespace BrideVik.Web.ApiClient
{
    public class DefaultProxySettings : IProxySettings
    {
        public ProxyConfigurationType ProxyConfigurationType => ProxyConfigurationType.AutoDetectDefaultConfiguration;
        public string Address => null;
        public int Port => 0;
        public bool BypassProxyOnLocal => false;
        public ProxyAuthentificationType ProxyAuthentificationType => ProxyAuthentificationType.Default;
        public string UserName => null;
        public string Password => null;
        public string Domain => null;
    }
}
