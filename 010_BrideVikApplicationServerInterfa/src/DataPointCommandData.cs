/*
 * Data contract naming a data point with two value strings, one for execute and one for reset, all
 * held as text.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

	[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Configuration.Interfaces")]
	public class DataPointCommandData
	{
		[DataMember]
		public string DataPoint { get; set; }

		[DataMember]
		public string ExecuteValue { get; set; }

		[DataMember]
		public string ResetValue { get; set; }
	}
}
