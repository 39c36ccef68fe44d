/*
 * Batch request to read data tables, with language id, user and the data points to read.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	public class EndPointReadDataTablesRequest {
		[DataMember]
		public string LanguageId { get; set; }
		[DataMember]
		public string User { get; set; }
		[DataMember]
		public EndPointDataTableDataPoint[] DataPoints { get; set; }
	}
}
