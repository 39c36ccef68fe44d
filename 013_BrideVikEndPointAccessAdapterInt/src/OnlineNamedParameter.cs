/*
 * Name and value pair for user-configured adapter parameters; the parameterless constructor leaves
 * both null.
 */
using System;
using System.Diagnostics;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DebuggerDisplay("{ToString()}")]
	public class OnlineNamedParameter {
		public string Name { get; set; }
		public string Value { get; set; }

		public OnlineNamedParameter() {
		}

		public OnlineNamedParameter(string name, string value) {
			Name = name;
			Value = value;
		}

		/// <summary>
		/// No separator follows the prefix: Name "Port" and Value "502" give
		/// "OnlineNamedParameterPort=502".
		/// </summary>
		public override string ToString() => "OnlineNamedParameter" + Name + "=" + Value;
	}
}
