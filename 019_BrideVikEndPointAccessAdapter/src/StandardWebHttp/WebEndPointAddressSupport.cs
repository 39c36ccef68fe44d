/*
 * Checks datapoint addresses only for presence. A null or empty address is rejected, with a
 * message added to the feedback context when one is given, and any other text is accepted.
 */
using System;
using BrideVik.EndPointAccessAdapter.Interfaces;


namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{	/// <summary>
	/// The class supports web endpoint addresses.
	/// </summary>
	public class WebEndPointAddressSupport : MarshalByRefObject, IAddressSupport
	{
		#region IAddressSupport

		public virtual bool IsAddressOkay(IEndPointAdapterFeedbackContext? feedbackContext, string? newAddress)
		{	if (String.IsNullOrEmpty(newAddress))
			{	feedbackContext?.AddMessage("Address not set.");
				return false;
			}
			return true;
		}

		public virtual string DefaultAddress
		{	get
			{	return "192.168.1.1";
			}
		}

		#endregion
	}
} // namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
