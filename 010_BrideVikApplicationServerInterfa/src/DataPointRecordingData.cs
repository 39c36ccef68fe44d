/*
 * Recording settings for a data point; interval and cache size each appear both as a fixed number
 * and as a data point name, next to a condition, a clear command and a time value kind. It is
 * listed as a known type of DataPointData.AdditionalInfo.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
	using System.Runtime.Serialization;

	[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Configuration.Interfaces")]
	public class DataPointRecordingData
	{
		[DataMember]
		public string RecordingDataPoint { get; set; }

		[DataMember]
		public string PersistenceId { get; set; }

		[DataMember]
		public string RecordingIntervalInSecondsDataPoint { get; set; }

		[DataMember]
		public string MaxCacheSizeDataPoint { get; set; }

		[DataMember]
		public int RecordingIntervalInSeconds { get; set; }

		[DataMember]
		public int MaxCacheSize { get; set; }

		[DataMember]
		public DataPointConditionData RecordingCondition { get; set; }

		[DataMember]
		public DataPointCommandData Clear { get; set; }

		[DataMember]
		public TimeValueType TimeValueType { get; set; }
	}
}
