/*
 * Holds a connection test's outcome, a success flag plus result text, serializable for service
 * calls.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	public class ConnectionTestResult {
		[DataMember]
		public bool IsSucceeded { get; set; }
		[DataMember]
		public string ResultText { get; set; }
	}
}
