/*
 * Named link between a source data point and a destination data point, all carried as plain
 * strings.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract]
    public class DataPointConnectionData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DestinationDataPoint { get; set; }

        [DataMember]
        public string SourceDataPoint { get; set; }
    }
}
