/*
 * Same fields as GetDataTablesRequest, except that the data points are plain name strings instead
 * of DataTableDataPoint entries.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract]
    public class GetValuesRequest
    {
		[DataMember]
		public string UserToken { get; set; }

		[DataMember]
		public string LocalUserName { get; set; }

		[DataMember]
		public string LanguageId { get; set; }

		[DataMember]
		public string[] DataPoints { get; set; }

		[DataMember]
		public bool IsPeriodPollingDisabled { get; set; }
	}
}
