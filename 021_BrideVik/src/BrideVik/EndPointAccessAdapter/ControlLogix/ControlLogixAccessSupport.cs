/*
 * Lists the four connection settings of a Logix controller with their defaults, accepts any
 * entered value and reports that data points are identified by address. The parameter names are
 * the constants that ControlLogixAccessAdapter.CreateOnlineAccess reads back. Deriving from
 * MarshalByRefObject lets the host call the object by reference across application domains.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.Online.ControlLogix.Standard;

namespace BrideVik.EndPointAccessAdapter.ControlLogix
{
    /// <summary>
    /// Describes the connection settings of a Logix controller.
    /// </summary>
    public class ControlLogixAccessSupport : MarshalByRefObject, IEndPointAccessSupport
    {
        public IEnumerable<OnlineNamedParameterDescription> GetParameterDescriptions(IEndPointAdapterFeedbackContext feedbackContext)
        {
            // The text defaults repeat the ones CreateOnlineAccess uses in code (ControlLogix,
            // 44818, "1,0", 2000), so a change must be made in both places; every CpuType member
            // is offered.
            return new List<OnlineNamedParameterDescription>
            {
                new OnlineNamedParameterDescription(ControlLogixAccessAdapter.CpuTypeParameter, "CPU type", NamedParameterType.PredefinedValues, null,
                    CpuType.ControlLogix.ToString(), Enum.GetNames(typeof(CpuType)).Select(name => new StandardValue(name, name)).ToList()),
                new OnlineNamedParameterDescription(ControlLogixAccessAdapter.PortParameter, "TCP port", NamedParameterType.UseConverter, new Int32Converter(), "44818"),
                new OnlineNamedParameterDescription(ControlLogixAccessAdapter.ProcessorPathParameter, "Processor path (backplane port, slot)", NamedParameterType.String, null, "1,0"),
                new OnlineNamedParameterDescription(ControlLogixAccessAdapter.SocketTimeoutMillisecondsParameter, "Timeout (ms)", NamedParameterType.UseConverter, new Int32Converter(), "2000")
            };
        }

        public bool IsParameterValid(IEndPointAdapterFeedbackContext feedbackContext, OnlineNamedParameter parameter)
        {
            // No value is checked, so any entry is accepted.
            return true;
        }

        public DataPointIdentificationType GetDataPointIdentificationType()
        {
            return DataPointIdentificationType.Address;
        }
    }
}
