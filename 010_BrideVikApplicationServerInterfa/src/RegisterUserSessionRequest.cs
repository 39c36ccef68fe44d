/*
 * Request that registers a user session by sending the user token and the application's install
 * timestamp.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class RegisterUserSessionRequest
  {
    [DataMember]
    public string UserToken { get; set; }
    [DataMember]
    public DateTime ApplicationInstalledOn { get; set; }
    /// <summary>
    /// This role field is obsolete; RegisterUserSessionResult returns the role instead.
    /// </summary>
    [DataMember]
    [Obsolete("09.05.2023: The whole PresentationData is now always returned - not role-specific. The active role is now returned in the RegisterUserSessionRequest. Leave this for a while if new runtimes are connected to older App Managers.")]
    public string UserRole { get; set; }
  }
}
