/*
 * One selectable value with its display name, fixed after construction;
 * OnlineNamedParameterDescription looks values up by Value to show DisplayName.
 */
using System;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	public class StandardValue {
		public string Value { get; private set; }
		public string DisplayName { get; private set; }
		public StandardValue(string value, string displayName) {
			Value = value;
			DisplayName = displayName;
		}
	}
}
