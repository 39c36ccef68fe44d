/*
 * Request message for the version that carries only the caller's user token.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class GetVersionRequest
  {
    [DataMember]
    public string UserToken { get; set; }
  }
}
