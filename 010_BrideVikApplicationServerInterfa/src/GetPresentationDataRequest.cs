/*
 * Request message for presentation data that carries only the caller's user token.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class GetPresentationDataRequest
  {
    [DataMember]
    public string UserToken { get; set; }
  }
}
