/*
 * Request for a connection test, carrying only the caller's language id.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	public class EndPointConnectionTestRequest {
		[DataMember]
		public string LanguageId { get; set; }
	}
}
