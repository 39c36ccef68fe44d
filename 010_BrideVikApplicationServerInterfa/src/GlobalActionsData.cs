/*
 * Contract grouping triggers, data point connections and CSV file recordings with an interface
 * version string; it holds the same two arrays as DisplayActionsData plus the recordings.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract]
    public class GlobalActionsData
    {
        [DataMember]
        public string AppManagerInterfaceVersion { get; set; }

        [DataMember]
        public TriggerData[] Triggers { get; set; }

        [DataMember]
        public DataPointConnectionData[] DataPointConnections { get; set; }

        [DataMember]
        public CsvFileDataPointRecordingData[] CsvFileRecordings { get; set; }
    }
}
