namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents the type of the proxy authentification used
    /// </summary>
    public enum ProxyAuthentificationType
    {
        /// <summary>
        /// Use the default authentification (UserName, Password and Domain from ProxySettings are ignored)
        /// </summary>
        Default = 0,

        /// <summary>
        /// Don't use authentification at all.
        /// </summary>
        ForceNoAuthentification = 1,

        /// <summary>
        /// Use the following proxy authentification
        /// </summary>
        Custom = 2
    }
}
