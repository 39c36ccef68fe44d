/*
 * Batch request to read values, carrying language id, user and the data points to read.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	public class EndPointReadValuesRequest {
		[DataMember]
		public string LanguageId { get; set; }
		[DataMember]
		public string User { get; set; }
		[DataMember]
		public EndPointDataPoint[] DataPoints { get; set; }
	}
}
