/*
 * Request contract whose only member is the caller's user token.
 */
namespace BrideVik.ApplicationServer.Interfaces
{   
    using System.Runtime.Serialization;

    [DataContract]    
    public class GetPropertyRequest
    {
        [DataMember]
        public string UserToken { get; set; }
    }
}
