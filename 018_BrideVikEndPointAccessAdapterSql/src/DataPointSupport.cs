/*
 * Checks user-entered data point addresses and reports each failure as a localized message through
 * the feedback context. IsAddressOkay classifies the address with AddressInfoProvider, then passes
 * placeholder and query addresses to helpers. The helpers turn a non-success result type into a
 * TextService key under the AddressUserInputValidation section. Any other address type, or any
 * exception inside the check, ends in a generic invalid-address message. GetService hands out
 * either this object or a new DataPointAddressConverter.
 */
using System;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.EndPointAccessAdapter.Interfaces.DataPointAddressConverter;

namespace BrideVik.EndPointAccessAdapter.Sql
{
	public sealed class DataPointSupport : IDataPointSupport
	{
		/// <summary>
		/// Prefix for every text id used here; the trailing dot joins it to the key name, matching
		/// the section.name keys TextService builds from its XML files.
		/// </summary>
		private static readonly string _section = "AddressUserInputValidation.";

		public bool IsAddressOkay(IEndPointAdapterFeedbackContext feedbackContext, string newAddress)
		{
			if (string.IsNullOrEmpty(newAddress))
			{
				// TextService.Instance throws NotSupportedException until TextService.Init has
				// run; this call is outside the try block, so that exception reaches the caller.
				feedbackContext.AddMessage(TextService.Instance.GetText(feedbackContext.LanguageId, _section + "PleaseEnterAddress"));
				return false;
			}

			// Exceptions from parsing or checking are swallowed here and end in the fallback
			// message after the catch.
			try
			{
				var provider = new AddressInfoProvider();
				var info = provider.GetAddressInfo(newAddress);

				// The casts below rely on AddressType matching the concrete info class returned by
				// the provider.
				if (info.AddressType == AddressType.PlaceholderAddress)
				{
					var infoAsPlaceHolder = (PlaceHolderAddressInfo) info;
					var errorText = GetPlaceHolderErrorTextOrNull(feedbackContext, infoAsPlaceHolder);

					if (!string.IsNullOrEmpty(errorText))
					{
						feedbackContext.AddMessage(errorText);
						return false;
					}

					return true;
				}

				if (info.AddressType == AddressType.QueryAddress)
				{
					var infoAsQuery = (QueryAddressInfo) info;
					var errorText = GetQueryErrorTextOrNull(feedbackContext, infoAsQuery);

					if (!string.IsNullOrEmpty(errorText))
					{
						feedbackContext.AddMessage(errorText);
						return false;
					}

					return true;
				}
			}
			catch (Exception)
			{ }

			// finally. If no case applied, add a fallback error message.
			feedbackContext.AddMessage(TextService.Instance.GetText(feedbackContext.LanguageId, _section + "InvalidAddress"));
			return false;
		}

		private static string GetPlaceHolderErrorTextOrNull(IEndPointAdapterFeedbackContext feedbackContext, PlaceHolderAddressInfo addressInfo)
		{
			if (feedbackContext == null) throw new ArgumentNullException(nameof(feedbackContext));
			if (addressInfo == null) throw new ArgumentNullException(nameof(addressInfo));

			var result = PlaceHolderAddressInterpreter.GetPlaceholderDescription(addressInfo.RawAddress).ResultType;

			if (result != PlaceholderAddressResultType.Succeeded)
			{
				// The key is built from the enum member name, e.g.
				// AddressUserInputValidation.PlaceholderAddressResultType.InvalidPlaceHolderNameCharacters;
				// if neither the user's language nor English has it, TextService returns the key
				// in angle brackets.
				var ret = TextService.Instance.GetText(feedbackContext.LanguageId, _section + "PlaceholderAddressResultType" + "." + result);

				if (result == PlaceholderAddressResultType.InvalidPlaceHolderNameCharacters)
					ret = string.Format(ret, addressInfo.Description.ErrorTextParameter);

				return ret;
			}

			return null;
		}

		private static string GetQueryErrorTextOrNull(IEndPointAdapterFeedbackContext feedbackContext, QueryAddressInfo addressInfo)
		{
			if (feedbackContext == null) throw new ArgumentNullException(nameof(feedbackContext));
			if (addressInfo == null) throw new ArgumentNullException(nameof(addressInfo));

			if (addressInfo.QueryAddressResultType != QueryAddressResultType.Succeded)
			{
				return TextService.Instance.GetText(feedbackContext.LanguageId, _section + "QueryAddressResultType" + "." + addressInfo.QueryAddressResultType);
			}

			return null;
		}

		public string DefaultAddress => "SELECT Column1 FROM Table";


		/// <summary>
		/// Returns this object for any type it implements, a new converter per request for
		/// IDataPointAddressConverter, and null for anything else; a null serviceType throws at
		/// IsInstanceOfType.
		/// </summary>
		public object GetService(Type serviceType)
		{
			if (serviceType.IsInstanceOfType(this))
			{
				return this;
			}

			if (serviceType == typeof(IDataPointAddressConverter))
			{
				return new DataPointAddressConverter();
			}

			return null;
		}
	}
}
