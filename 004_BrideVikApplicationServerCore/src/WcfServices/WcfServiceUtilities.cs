using System.ServiceModel;
using System.ServiceModel.Channels;
using BrideVik.ApplicationServer.Core.DomainLogic;
using BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;

namespace BrideVik.ApplicationServer.Core.WcfServices
{
    /// <summary>
    /// Access helpers shared by the WCF services; they read the client address from the current
    /// operation context.
    /// </summary>
    public static class WcfServiceUtilities
    {
        /// <summary>
        /// Determines if the current client has access to the application service
        ///   by using the user token and the IP address of the current client
        /// </summary>
        /// <param name="userToken">input: token of the current user, should not be a GUID only</param>
        /// <param name="application">output: current application service</param>
        /// <param name="user">output: current user</param>
        /// <returns>true if all conditions for access fulfilled</returns>
        public static bool GetAccessInfos(string userToken, out ApplicationService application, out User user)
        {
            // Token and client IP are checked together; the out values are only meant to be used
            // when this returns true.
            return CoreServices.AccessControlService.IsAccessAllowed(
               userToken, GetClientIpAddress(), out application, out user);
        }

        /// <summary>
        /// Determines if installation via the web is granted
        /// </summary>
        /// <returns>true if all conditions for access fulfilled</returns>
        public static bool IsRemoteInstallGranted()
        {
            // check if general remote admin is enabled
            bool isRemoteInstallGranted = CoreServices.SettingsManager.GetSettingValue<bool>(
               ServiceSettings.General.IsRemoteInstallGranted);

            return isRemoteInstallGranted;
        }

        /// <summary>
        /// Checks the passed password to securely authenticate access from gateway settings
        /// </summary>
        /// <param name="password"></param>
        /// <returns>true if authentication succeeded, false otherwise</returns>
        public static bool AuthenticateGateway(string password)
        {
            // verify password for access only from gateway settings device
            string serverPassword = CoreServices.SettingsManager.GetSettingValue<string>(ServiceSettings.General.ServerPassword);
            // The stored setting is kept protected and is unprotected here before comparing.
            serverPassword = SystemUtilities.GetUnprotectedText(serverPassword);

            // An exact, case-sensitive ordinal comparison; a null password matches only a null
            // stored value.
            if (password != serverPassword)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines the client IP address of the current client
        /// </summary>
        /// <returns>IP address</returns>
        public static string GetClientIpAddress()
        {
            // Must run on a WCF call thread: OperationContext.Current is null elsewhere and this
            // line would throw.
            object prop;
            OperationContext.Current.IncomingMessageProperties.TryGetValue(RemoteEndpointMessageProperty.Name, out prop);
            RemoteEndpointMessageProperty endpoint = prop as RemoteEndpointMessageProperty;
            // Returns null when the message carries no remote endpoint property.
            return endpoint == null ? null : endpoint.Address;
        }
    }
}
