/*
 * Describes the configurable parameters of the standard web HTTP adapter and hands out its helper
 * services. GetParameterDescriptions gathers three groups (common, custom-mode and
 * conventional-mode), each built by a private static method that resolves the caller's language
 * and fetches display texts through GetText, which prefixes every text id with the
 * AdapterParameters. section before asking the shared TextService. Each predefined-value list
 * pairs an enum name with a localized label. GetService creates fresh helper objects on request,
 * and the class holds no instance state besides the text-section constant.
 */
using System;
using System.Collections.Generic;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;


namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{	public class StandardWebHttpAccessSupport : IEndPointAccessSupport, IParametersSupport, IServiceProvider
	{
		#region Private constants

		/// <summary>
		/// Prefix joined to each text id by GetText; for example the id "Port" becomes the lookup
		/// key "AdapterParameters.Port".
		/// </summary>
		private const string m_TextSection = "AdapterParameters.";

		#endregion
		#region IEndPointAccessSupport

		/// <summary>
		/// Returns the common, then custom, then conventional descriptions in one list, and
		/// includes both mode-specific groups whatever operation mode is chosen; each name
		/// described here matches one that StandardWebHttpUtilities reads back.
		/// </summary>
		public virtual IEnumerable<OnlineNamedParameterDescription> GetParameterDescriptions(IEndPointAdapterFeedbackContext feedbackContext)
		{	var list = new List<OnlineNamedParameterDescription>();
			list.AddRange(GetCommonParameterDescriptions(feedbackContext));
			list.AddRange(GetCustomParameterDescriptions(feedbackContext));
			list.AddRange(GetConventionalParameterDescriptions(feedbackContext));
			return list;		
		}
		
		/// <summary>
		/// Accepts every parameter without checking it, so a value such as a non-numeric port only
		/// fails when StandardWebHttpUtilities.GetParameter converts it.
		/// </summary>
		public virtual bool IsParameterValid(IEndPointAdapterFeedbackContext feedbackContext, OnlineNamedParameter parameter)
		{	return true;
		}

		/// <summary>
		/// Each matching call creates a new helper object; for any other service type it returns
		/// null, as IServiceProvider callers expect for unsupported services.
		/// </summary>
		public virtual object GetService(Type serviceType)
		{	if (AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IAddressSupport)))
				return new WebEndPointAddressSupport();
			if (AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IParametersUiSupport)))
				return new ParametersUiSupport();
			return null;
		}
	

		/// <summary>
		/// Datapoints of this adapter are identified by their address.
		/// </summary>
		public virtual DataPointIdentificationType GetDataPointIdentificationType()
		{	return DataPointIdentificationType.Address;
		}

		#endregion
		#region Private methods

		/// <summary>
		/// Builds the four common descriptions, but lists port and timeout between operation mode
		/// and protocol rather than in construction order. Port and timeout are typed through
		/// Int32Converter with the string defaults "80" and "2000".
		/// </summary>
		private static IEnumerable<OnlineNamedParameterDescription> GetCommonParameterDescriptions(IEndPointAdapterFeedbackContext feedbackContext)
		{	var languageId = GetLanguageId(feedbackContext);
			var operationModeParameterDescription = new OnlineNamedParameterDescription("OperationMode", GetText(languageId, "OperationMode"), NamedParameterType.PredefinedValues, null, OperationMode.Custom.ToString(), GetOperationModes(languageId), GetText(languageId, "OperationModeHint"), OperationMode.Conventional.ToString());
			var protocolParameterDescription = new OnlineNamedParameterDescription("Protocol", GetText(languageId, "Protocol"), NamedParameterType.PredefinedValues, null, ProtocolType.Http.ToString(), GetProtocolTypes());
            var portParameterDescription = new OnlineNamedParameterDescription("Port", GetText(languageId, "Port"), NamedParameterType.UseConverter, new System.ComponentModel.Int32Converter(), "80");
			var timeoutParameterDescription = new OnlineNamedParameterDescription("TimeoutMilliseconds", GetText(languageId, "Timeout"), NamedParameterType.UseConverter, new System.ComponentModel.Int32Converter(), "2000");
			return new List<OnlineNamedParameterDescription>{ operationModeParameterDescription, portParameterDescription, timeoutParameterDescription, protocolParameterDescription };
		}

		/// <summary>
		/// Namespace, user name and password default to empty strings here, and GetParameter later
		/// turns an empty value into its null default.
		/// </summary>
		private static IEnumerable<OnlineNamedParameterDescription> GetCustomParameterDescriptions(IEndPointAdapterFeedbackContext feedbackContext)
		{	var languageId = GetLanguageId(feedbackContext);
			var namespaceParameterDescription = new OnlineNamedParameterDescription("HttpNamespace", GetText(languageId, "Namespace"), NamedParameterType.String, null, "", null, GetText(languageId, "NamespaceHint"));
			var datapointContextTypeParameterDescription = new OnlineNamedParameterDescription("DataPointContextType", GetText(languageId, "DatapointContext"), NamedParameterType.PredefinedValues, null, DataPointContextType.Global.ToString(), GetDataPointContextTypeTypes(languageId), GetText(languageId, "DatapointContextHint"));
			var authenticationTypeParameterDescription = new OnlineNamedParameterDescription("AuthenticationType", GetText(languageId, "Authentication"), NamedParameterType.PredefinedValues, null, AuthenticationType.None.ToString(), GetAuthenticationTypes(languageId));
			var userNameParameterDescription = new OnlineNamedParameterDescription("UserName", GetText(languageId, "UserName"), NamedParameterType.String, null, "");
			var passwordParameterDescription = new OnlineNamedParameterDescription("Password", GetText(languageId, "Password"), NamedParameterType.PasswordString, null, "");
			return new List<OnlineNamedParameterDescription>{ namespaceParameterDescription, datapointContextTypeParameterDescription, authenticationTypeParameterDescription, userNameParameterDescription, passwordParameterDescription };
		}

		/// <summary>
		/// Returned as an array rather than a list; both path extensions default to empty, which
		/// GetParameter maps back to its own "" default.
		/// </summary>
		private static IEnumerable<OnlineNamedParameterDescription> GetConventionalParameterDescriptions(IEndPointAdapterFeedbackContext feedbackContext)
		{	var languageId = GetLanguageId(feedbackContext);
			var accessTypeParameterDescription = new OnlineNamedParameterDescription("AccessType", GetText(languageId, "AccessType"), NamedParameterType.PredefinedValues, null, ConventionalAccessType.CollectiveRead.ToString(), GetAccessTypes(languageId), GetText(languageId, "AccessTypeHint"));
			var readPathExtensionParameterDescription = new OnlineNamedParameterDescription("ReadPathExtension", GetText(languageId, "ReadPathExtension"), NamedParameterType.String, null, "");
			var writeRequestMethodTypeParameterDescription = new OnlineNamedParameterDescription("WriteRequestMethodType", GetText(languageId, "WriteRequestMethodType"), NamedParameterType.PredefinedValues, null, WriteRequestMethodType.Put.ToString(), GetWriteRequestMethodTypes(languageId), GetText(languageId, "WriteRequestMethodTypeHint"));
			var isAlivePathExtensionParameterDescription = new OnlineNamedParameterDescription("IsAlivePathExtension", GetText(languageId, "IsAlivePathExtension"), NamedParameterType.String, null, "", null, GetText(languageId, "IsAlivePathExtensionHint"));
			return new[] { accessTypeParameterDescription, readPathExtensionParameterDescription, writeRequestMethodTypeParameterDescription, isAlivePathExtensionParameterDescription };
		}

		/// <summary>
		/// A missing context or a null language id falls back to "en", one of the two languages
		/// that StandardWebHttpAdapter registers with TextService.
		/// </summary>
		private static string GetLanguageId(IEndPointAdapterFeedbackContext? feedbackContext)
		{	return feedbackContext?.LanguageId ?? "en";
		}

		/// <summary>
		/// Protocol labels are the fixed texts HTTP and HTTPS and are not localized, so no language
		/// id is taken.
		/// </summary>
		private static List<StandardValue> GetProtocolTypes()
		{	return new List<StandardValue>
			{	new StandardValue(ProtocolType.Http.ToString(), "HTTP"),
				new StandardValue(ProtocolType.Https.ToString(), "HTTPS")
			};
		}

		/// <summary>
		/// Each entry pairs the enum name with a label looked up under an enum-qualified key such
		/// as OperationMode.Custom.
		/// </summary>
		private static List<StandardValue> GetOperationModes(string languageId)
		{	return new List<StandardValue>
			{	new StandardValue(OperationMode.Conventional.ToString(), GetText(languageId, "OperationMode.Conventional")),
				new StandardValue(OperationMode.Custom.ToString(), GetText(languageId, "OperationMode.Custom"))
			};
		}

		private static List<StandardValue> GetAccessTypes(string languageId)
		{	return new List<StandardValue>
			{	new StandardValue(ConventionalAccessType.CollectiveRead.ToString(), GetText(languageId, "ConventionalAccessType.CollectiveRead")),
				new StandardValue(ConventionalAccessType.DataPointUrl.ToString(), GetText(languageId, "ConventionalAccessType.DataPointUrl"))
			};
		}

		private static List<StandardValue> GetWriteRequestMethodTypes(string languageId)
		{	return new List<StandardValue>
			{	new StandardValue(WriteRequestMethodType.Put.ToString(), GetText(languageId, "WriteRequestMethodType.Put")),
				new StandardValue(WriteRequestMethodType.Post.ToString(), GetText(languageId, "WriteRequestMethodType.Post"))
			};
		}

		/// <summary>
		/// Offers None, Custom and Basic in that order, building each text key from the enum name,
		/// e.g. AuthenticationType.Basic.
		/// </summary>
		private static List<StandardValue> GetAuthenticationTypes(string languageId)
		{	var authenticationTypes = new List<StandardValue>();
			foreach (AuthenticationType authenticationType in new[] { AuthenticationType.None, AuthenticationType.Custom, AuthenticationType.Basic })
				authenticationTypes.Add(new StandardValue(authenticationType.ToString(), GetText(languageId, $"AuthenticationType.{authenticationType.ToString()}")));
			return authenticationTypes;
		}

		/// <summary>
		/// Same pattern for Global, Language and User, with keys such as DataPointContextType.User.
		/// </summary>
		private static List<StandardValue> GetDataPointContextTypeTypes(string languageId)
		{	var authenticationTypes = new List<StandardValue>();
			foreach (DataPointContextType dataPointContextType in new[] { DataPointContextType.Global, DataPointContextType.Language, DataPointContextType.User })
				authenticationTypes.Add(new StandardValue(dataPointContextType.ToString(), GetText(languageId, $"DataPointContextType.{dataPointContextType.ToString()}")));
			return authenticationTypes;
		}

		private static string GetText(string languageId, string textId)
		{	return TextService.Instance.GetText(languageId, m_TextSection + textId);
		}

		#endregion
	}
} // namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
