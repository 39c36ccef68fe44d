namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents the type of the proxy configuration
    /// </summary>
    public enum ProxyConfigurationType
    {
        /// <summary>
        /// Auto detect the default proxy settings (Address, Port and BypassProxyOnLocal from ProxySettings are ignored)
        /// </summary>
        AutoDetectDefaultConfiguration = 0,

        /// <summary>
        /// Don't use a proxy at all.
        /// </summary>
        ForceNoProxy = 1,

        /// <summary>
        /// A custom proxy configuration.
        /// </summary>
        Custom = 2
    }
}
