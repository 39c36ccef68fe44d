/*
 * One write item pairing a data point with the value text to write, used by write requests.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	public class NamedDataPointValue {
		[DataMember]
		public EndPointDataPoint DataPoint { get; set; }
		[DataMember]
		public string Value { get; set; }
	}
}
