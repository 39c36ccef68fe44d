/*
 * Immutable settings for a custom endpoint, passed to CustomEndPointAccessClient. That client's
 * constructor forwards the authentication type, user name and plain-text password to the base
 * class, where the password is turned into a SecureString.
 */
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{
    public sealed class CustomEndPointConfiguration
    {
        #region Properties
        public string HttpNamespace { get; }

        public AuthenticationType AuthenticationType { get; }

        public string UserName { get; }

        public string Password { get; }

        public DataPointContextType DataPointContextType { get;}
        #endregion

        #region Init
        public CustomEndPointConfiguration(string httpNamespace, AuthenticationType authenticationType, string userName, string password, DataPointContextType dataPointContextType)
        {
            HttpNamespace = httpNamespace;
            AuthenticationType = authenticationType;
            UserName = userName;
            Password = password;
            DataPointContextType = dataPointContextType;
        }
        #endregion
    }
}
