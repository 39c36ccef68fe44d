namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents proxy settings.
    /// </summary>
    public interface IProxySettings
    {
        /// <summary>
        /// Gets the proxy configuration type.
        /// </summary>
        ProxyConfigurationType ProxyConfigurationType { get; }

        /// <summary>
        /// Gets the proxy address.
        /// </summary>
        string Address { get; }

        /// <summary>
        /// Gets the proxy port.
        /// </summary>
        int Port { get; }

        /// <summary>
        /// Gets a flag indicating whether all local connections should bypass the proxy.
        /// </summary>
        bool BypassProxyOnLocal { get; }

        /// <summary>
        /// Gets the proxy authentification type.
        /// </summary>
        ProxyAuthentificationType ProxyAuthentificationType { get; }

        /// <summary>
        /// Gets the user name for RAS authentification. See RAS protocol for details.
        /// </summary>
        string UserName { get; }

        /// <summary>
        /// Gets the password for RAS authentification. See RAS protocol for details.
        /// </summary>
        string Password { get; }

        /// <summary>
        /// Gets the domain of the RAS authentification. Ignored by most current HTTP proxies. See RAS protocol for details.
        /// </summary>
        string Domain { get; }
    }
}
