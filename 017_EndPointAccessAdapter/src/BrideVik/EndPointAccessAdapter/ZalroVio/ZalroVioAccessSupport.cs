/*
 * Describes the connection settings of an S7.Net based endpoint and the services it offers.
 * GetParameterDescriptions builds four named parameters whose labels come from S7Utilities in the
 * caller's language: a PLC choice list, then rack, slot and timeout as integers. IsParameterValid
 * accepts every parameter, and GetService hands out only address support.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.ZalroVio
{
    public class ZalroVioAccessSupport : MarshalByRefObject, IEndPointAccessSupport, IParametersSupport, IServiceProvider
    {
        /// <summary>
        /// The PLC choices use each CpuType name as both value and display text, so the default
        /// "S71200" string matches one of the offered choices.
        /// </summary>
        public IEnumerable<OnlineNamedParameterDescription> GetParameterDescriptions(
            IEndPointAdapterFeedbackContext feedbackContext)
        {
            // Prepare standard values for CPU Value
            List<StandardValue> cpuTypes = new List<StandardValue>(
                from c in Enum.GetValues(typeof(S7.Net.CpuType)).Cast<S7.Net.CpuType>()
                select new StandardValue(c.ToString(), c.ToString()));

            // Define generic parameters which all sub-nodes will have in common.
            OnlineNamedParameterDescription plcParameter = new OnlineNamedParameterDescription(
                "PLC",
                S7Utilities.GetLanguageText(feedbackContext.LanguageId, S7Utilities.TextType.Cpu),
                NamedParameterType.PredefinedValues,
                null,
                S7.Net.CpuType.S71200.ToString(),
                cpuTypes);

            // Rack and slot convert through Int32Converter, so their text must parse as a 32-bit
            // integer; both default to 0.
            OnlineNamedParameterDescription rackParameter = new OnlineNamedParameterDescription(
                "RACK",
                S7Utilities.GetLanguageText(feedbackContext.LanguageId, S7Utilities.TextType.RackNumber),
                NamedParameterType.UseConverter,
                new System.ComponentModel.Int32Converter(),
                "0",
                null);

            OnlineNamedParameterDescription slotParameter = new OnlineNamedParameterDescription(
                "SLOT",
                S7Utilities.GetLanguageText(feedbackContext.LanguageId, S7Utilities.TextType.SlotNumber),
                NamedParameterType.UseConverter,
                new System.ComponentModel.Int32Converter(),
                "0",
                null);

            // The timeout also converts through Int32Converter and its label is the milliseconds
            // text, so the default 10000 means ten seconds.
            OnlineNamedParameterDescription timeoutParameter = new OnlineNamedParameterDescription(
                "TIMEOUT",
                S7Utilities.GetLanguageText(feedbackContext.LanguageId, S7Utilities.TextType.TimeoutInMilliseconds),
                NamedParameterType.UseConverter,
                new System.ComponentModel.Int32Converter(),
                "10000",
                null);
            // Return the generic parameters for all cases
            return new List<OnlineNamedParameterDescription> { plcParameter, rackParameter, slotParameter, timeoutParameter };
        }

        public bool IsParameterValid(
            IEndPointAdapterFeedbackContext feedbackContext, 
            OnlineNamedParameter parameter)
        {
            // Every parameter is reported valid, whatever its value.
            return true;
        }

        public object GetService(Type serviceType)
        {
            // A new EndPointAddressSupport is created on each request, so callers never share one
            // instance.
            if (AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IAddressSupport)))
                return new EndPointAddressSupport();
            // Any other service type yields null, so callers must handle a missing service.
            return null;
        }

        public DataPointIdentificationType GetDataPointIdentificationType()
        {
            // Data points are located by address, in line with the address support that GetService
            // returns.
            return DataPointIdentificationType.Address;
        }
    }
}
