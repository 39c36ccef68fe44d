/*
 * Data table entry naming a data point, with a modification id string and name/value parameters.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract]
    public class DataTableDataPoint
    {
		[DataMember]
		public string DataPoint { get; set; }

		[DataMember]
		public string LastModificiationId { get; set; }

		[DataMember]
		public DataPointParameter[] Parameters { get; set; }
	}
}
