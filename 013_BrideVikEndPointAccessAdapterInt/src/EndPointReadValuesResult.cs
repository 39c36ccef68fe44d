/*
 * Response to ReadValues: an overall operation result plus per-data-point value results.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	public class EndPointReadValuesResult {
		[DataMember]
		public EndPointOperationResult Result { get; set; }
		[DataMember]
		public DataPointValueResult[] Values { get; set; }
	}
}
