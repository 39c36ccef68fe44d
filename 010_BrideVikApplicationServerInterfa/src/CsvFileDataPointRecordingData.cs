namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;
    
    /// <summary>
    /// Settings for one CSV recording of data points: file interval, recording period in
    /// milliseconds, an idle-deletion switch with its month count, and the columns.
    /// </summary>
    public class CsvFileDataPointRecordingData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public MessageArchiveFileInterval FileInterval { get; set; }

        [DataMember]
        public int RecordingIntervalInMilliseconds { get; set; }

        [DataMember]
        public bool IsDeleteFileAfterIdleInMonthsEnabled { get; set; }

        /// <summary>
        /// This value is stored even when the switch above is false; nothing in this type ties the
        /// two together.
        /// </summary>
        [DataMember]
        public int DeleteFileAfterIdleInMonths { get; set; }

        [DataMember]
        public CsvFileDataPointRecordingColumnData[] Columns { get; set; }
    }
}
