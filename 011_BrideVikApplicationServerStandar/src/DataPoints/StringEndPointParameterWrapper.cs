/*
 * Wraps an optional string so that an unset parameter can be told apart from one explicitly set,
 * including one set to null.
 */
using System.Runtime.ExceptionServices;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.ScriptDataPoints;
using BrideVik.EndPointAccessAdapter.Interfaces;


namespace BrideVik.ApplicationServer.Standard.DataPoints {
	public class StringEndPointParameterWrapper {
		public bool IsSet { get; }
		public string Value { get; }

		public StringEndPointParameterWrapper() {
			IsSet = false;
		}

		/// <summary>
		/// IsSet is true even when the given value is null.
		/// </summary>
		public StringEndPointParameterWrapper(string value) {
			Value = value;
			IsSet = true;
		}
	}
}
