/*
 * Holds one data point's read result: the value text, its access state and an error message,
 * serialized for service calls.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	public class DataPointValueResult {
		[DataMember]
		public string Value { get; set; }
		[DataMember]
		public DataPointAccessState AccessState { get; set; }
		[DataMember]
		public string ErrorMessage { get; set; }
	}
}
