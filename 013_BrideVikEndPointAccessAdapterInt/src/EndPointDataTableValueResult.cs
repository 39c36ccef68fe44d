/*
 * Result for one data table read: table content, modification kind, access state, error message
 * and a modification id.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	public class EndPointDataTableValueResult {
		[DataMember]
		public EndPointDataTable DataTable { get; set; }
		[DataMember]
		public EndPointDataTableModificationType ModificationType { get; set; }
		[DataMember]
		public DataPointAccessState AccessState { get; set; }
		[DataMember]
		public string ErrorMessage { get; set; }
		/// <summary>
		/// Clients can send this back as EndPointDataTableDataPoint.LastModificationId on the next
		/// read.
		/// </summary>
		[DataMember]
		public string ModificationId { get; set; }
	}
}
