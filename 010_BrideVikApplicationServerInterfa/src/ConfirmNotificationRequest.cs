/*
 * Request contract carrying a user token, the numeric id of a notification and the kind of
 * confirmation.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]    
    public class ConfirmNotificationRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public NotificationConfirmationType ConfirmationType { get; set; }
    }
}
