/*
 * Serializable name and value pair attached to data points; the debugger shows it through
 * ToString.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	[DebuggerDisplay("{ToString()}")]
	public class NamedValueParameter {
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public string Value { get; set; }

		/// <summary>
		/// Null parts print as empty, e.g. Name "Port" with Value null gives "NamedValueParameter:
		/// Name=Port, Value=".
		/// </summary>
		public override string ToString() => "NamedValueParameter: Name=" + Name + ", Value=" + Value;
	}
}
