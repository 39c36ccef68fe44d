/*
 * Request message that carries only the caller's user token.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class GetInstalledOnRequest
  {
    [DataMember]
    public string UserToken { get; set; }
  }
}
