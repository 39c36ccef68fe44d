/*
 * Reply to session registration, carrying presentation update information, the interface version,
 * the user's language id and the user role.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class RegisterUserSessionResult
  {
    [DataMember]
    public PresentationUpdateInformation PresentationUpdateInformation { get; set; }
    [DataMember]
    public string AppManagerInterfaceVersion { get; set; }
    [DataMember]
    public string UserLanguageId { get; set; }
    [DataMember]
    public string UserRole { get; set; }
  }
}
