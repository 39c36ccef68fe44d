/*
 * Column of a CSV recording: column name, source data point and a nullable decimal count, where
 * null differs from zero.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    public class CsvFileDataPointRecordingColumnData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DataPoint { get; set; }

        [DataMember]
        public int? NumberOfDecimals { get; set; }
    }
}
