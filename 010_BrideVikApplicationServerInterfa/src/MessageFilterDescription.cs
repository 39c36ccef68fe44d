/*
 * Two arrays of long ids, one for message classes and one for message groups, used as a filter.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract]   
    public class MessageFilterDescription
    {
        [DataMember]
        public long[] FilteredMessageClassIds { get; set; }

        [DataMember]
        public long[] FilteredMessageGroupIds { get; set; }
    }
}
