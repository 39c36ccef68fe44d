/*
 * Overall success flag and error message for a read, write, connect or disconnect operation.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	public class EndPointOperationResult {
		[DataMember]
		public bool IsSucceeded { get; set; }
		[DataMember]
		public string ErrorMessage { get; set; }
		[DataMember]
		public int ErrorId { get; set; } // Currently unused
	}
}
