/*
 * Reads the adapter's named parameters back into typed configuration objects. Each
 * Get...Configuration method looks up its names through GetParameter, which supplies a default
 * when a name is missing or its value is empty. It then passes the values to the matching
 * configuration constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;


namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{	/// <summary>
	/// The class contains static utilities.
	/// </summary>
	internal static class StandardWebHttpUtilities
	{
		#region Public static methods

		public const string DataPointAddressPlaceHolder = "{DatapointAddress}";

		/// <summary>
		/// With no parameters at all this yields Custom mode, port 80, HTTP and a 1000 ms timeout.
		/// </summary>
		public static CommonConfiguration GetCommonConfiguration(IEnumerable<OnlineNamedParameter> parameters)
		{	var operationMode = GetParameter(parameters, "OperationMode", OperationMode.Custom);
			var port = GetParameter(parameters, "Port", 80);
            var protocol = GetParameter(parameters, "Protocol", ProtocolType.Http);
            var timeout = GetParameter(parameters, "TimeoutMilliseconds", 1000);
			return new CommonConfiguration(operationMode, protocol, port, timeout);
		}

		public static ConventionalEndPointConfiguration GetConventionalConfiguration(IEnumerable<OnlineNamedParameter> parameters)
		{	var accessType = GetParameter(parameters, "AccessType", ConventionalAccessType.CollectiveRead);
			var writeRequestMethodType = GetParameter(parameters, "WriteRequestMethodType", WriteRequestMethodType.Put);
			var readPathExtension = GetParameter(parameters, "ReadPathExtension", "");
			var isAlivePathExtension = GetParameter(parameters, "IsAlivePathExtension", "");
			return new ConventionalEndPointConfiguration(accessType, writeRequestMethodType, readPathExtension, isAlivePathExtension);
		}

		public static CustomEndPointConfiguration GetCustomConfiguration(IEnumerable<OnlineNamedParameter> parameters)
		{	var @namespace = GetParameter<string?>(parameters, "HttpNamespace", null);
			var authenticationType = GetParameter(parameters, "AuthenticationType", AuthenticationType.None);
			var userName = GetParameter<string?>(parameters, "UserName", null);
			var password = GetParameter<string?>(parameters, "Password", null);
            var dataPointContextType = GetParameter(parameters, "DataPointContextType", DataPointContextType.Global);
            return new CustomEndPointConfiguration(@namespace, authenticationType, userName, password, dataPointContextType);
		}

        #endregion
        #region Internal methods

        /// <summary>
        /// Takes the first parameter whose name matches ignoring case, so any later duplicates are
        /// ignored. Enums are parsed by member name, case-sensitively, and an unknown name throws.
        /// Other types go through Convert.ChangeType with invariant culture, so Port "8080" becomes
        /// 8080 while "80a" throws a FormatException.
        /// </summary>
        internal static T? GetParameter<T>(IEnumerable<OnlineNamedParameter> parameters, string parameterName, T? defaultValue)
		{	var v = parameters.FirstOrDefault(p => p.Name.ToLower() == parameterName.ToLower());
			if (v != null)
			{	var value = v.Value;
				if (String.IsNullOrEmpty(value))
					return defaultValue;
				if (typeof(T).IsEnum)
					return (T)Enum.Parse(typeof(T), value);
				return (T?)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
			}
			return defaultValue;
		}

		#endregion
	}
} // namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
