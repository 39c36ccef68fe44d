/*
 * Describes the three parameters the access adapter reads (IP port, timeout and optional root
 * symbol name) together with their editors and default text. It accepts any parameter value,
 * identifies data points by name, and supplies BeckhoffEndPointAddressSupport as the address
 * checker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Beckhoff
{
    public class BeckhoffAccessSupport : MarshalByRefObject, IEndPointAccessSupport, IParametersSupport, IServiceProvider
    {
        public IEnumerable<OnlineNamedParameterDescription> GetParameterDescriptions(IEndPointAdapterFeedbackContext feedbackContext)
        {
            // The default texts "851" and "5000" mirror the fallbacks in
            // BeckhoffAccessAdapter.CreateOnlineAccess, so change both together.
            OnlineNamedParameterDescription parameterAddress = new OnlineNamedParameterDescription(BeckhoffAccessAdapter.IpPortParameterName, @"IP port", NamedParameterType.UseConverter, new Int32Converter(), "851", null);
            OnlineNamedParameterDescription parameterTimeout = new OnlineNamedParameterDescription(BeckhoffAccessAdapter.TimeoutMillisecondsParameterName, @"Timeout [ms]", NamedParameterType.UseConverter, new Int32Converter(), "5000", null);
            OnlineNamedParameterDescription parameterRootSymbolName = new OnlineNamedParameterDescription(BeckhoffAccessAdapter.RootSymbolNameParameterName, @"Root symbol name (optional)", NamedParameterType.String, null, "", null);

            return new List<OnlineNamedParameterDescription> { parameterAddress, parameterTimeout, parameterRootSymbolName };
        }

        /// <summary>
        /// Returns true for every parameter, including a port or timeout outside any sensible
        /// range.
        /// </summary>
        public bool IsParameterValid(IEndPointAdapterFeedbackContext feedbackContext, OnlineNamedParameter parameter)
        {
            return true;
        }

        public object GetService(Type serviceType)
        {
            // A new address checker is created on each request; other service types yield null.
            if (AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IAddressSupport)))
            {
                return new BeckhoffEndPointAddressSupport();
            }

            return null;
        }

        public DataPointIdentificationType GetDataPointIdentificationType()
        {
            // Data points are addressed by symbol name, which matches the AddressId built from the
            // address in SymbolicAccessAdapterBase.
            return DataPointIdentificationType.Name;
        }
    }
}
