using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	public class EndPointDataPoint {
		/// <summary>
		/// For data points that were imported through the <see cref="IDataPointImporter"/> interface, this is an end point specific identification string
		/// that allows the end point to identify the data, depending on the structure and the type of the end point.
		/// 
		/// For custom data points that were not imported from the end point, this is a certain structure. Each end point adapter must specify
		/// how end point address for its custom data points is constructed. Since version 1.7.0, the <see cref="IAddressSupport"/> interface
		/// may be used for this purpose.
		/// </summary>
		[DataMember]
		public string DataPointAddress { get; set; }
		/// <summary>
		/// May be null or empty when the address alone is enough.
		/// </summary>
		[DataMember]
		public NamedValueParameter[] Parameters { get; set; }
	}
}
