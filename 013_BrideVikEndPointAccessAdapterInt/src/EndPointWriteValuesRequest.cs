using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	public class EndPointWriteValuesRequest {
		[DataMember]
		public string LanguageId { get; set; }
		[DataMember]
		public string User { get; set; }
		/// <remarks>In version 1.5.0 the UHMI service did not provide this consistently. (only in Action calls)
		/// We had intended to add this field in 1.4.6, but accidentally using it in the UHMI service broke the endpoint testing
		/// until the bugs were fixed and released in 1.5.0.
		///
		/// This value is allowed to return null also in 1.5.0 and up, if it could not be provided by the code.</remarks>
		///
		/// Not all UHMI adapters of us actively use this value, as they have been working fine without it.
		///
		[DataMember]
		public string InitiatorUser { get; set; }
		[DataMember]
		public NamedDataPointValue[] DataPointValues { get; set; }
	}
}
