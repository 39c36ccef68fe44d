/*
 * Pairs the overall operation result with the value results for the requested data tables.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	public class EndPointReadDataTablesResult {
		[DataMember]
		public EndPointOperationResult Result { get; set; }
		[DataMember]
		public EndPointDataTableValueResult[] Values { get; set; }
	}
}
