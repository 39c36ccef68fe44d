/*
 * Data contract grouping an array of triggers with an array of data point connections; either
 * array may be null.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract]
    public class DisplayActionsData
    {
        [DataMember]
        public TriggerData[] Triggers { get; set; }

        [DataMember]
        public DataPointConnectionData[] DataPointConnections { get; set; }
    }
}
