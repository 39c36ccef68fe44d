/*
 * Condition on a data point: a condition kind, two text parameters and a compare kind, serialized
 * under the configuration contract namespace.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

	[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Configuration.Interfaces")]
	public class DataPointConditionData
	{
		[DataMember]
		public string DataPoint { get; set; }

		[DataMember]
		public ConditionType Condition { get; set; }

		[DataMember]
		public string Parameter1 { get; set; }

		[DataMember]
		public string Parameter2 { get; set; }

		[DataMember]
		public ConditionCompareType CompareType { get; set; }
	}
}
