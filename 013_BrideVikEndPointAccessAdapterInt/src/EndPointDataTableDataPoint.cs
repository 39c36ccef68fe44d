using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	[DebuggerDisplay("{ToString()}")]
	public class EndPointDataTableDataPoint {
		[DataMember]
		public string DataPointAddress { get; set; }
		[DataMember]
		public NamedValueParameter[] Parameters { get; set; }
		/// <summary>
		/// The identification of the most recent modification of the value, or null
		/// if the client application doesn't know the ID. The adapter can check this
		/// to not return the same modifications again.
		/// </summary>
		[DataMember]
		public string LastModificationId { get; set; }
		/// <summary>
		/// Reports HasParameters as false for both a null and an empty Parameters array.
		/// </summary>
		public override string ToString() =>
			"EndPointDataTableDataPoint" +
			$": DataPointAddress={DataPointAddress}, LastModificationId={LastModificationId}, HasParameters={Parameters?.Any() == true}";
	}
}
