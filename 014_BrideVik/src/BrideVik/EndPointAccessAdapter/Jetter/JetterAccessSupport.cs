/*
 * Tells the host which end point parameters a Jetter connection has and that data points are
 * identified by address. Each parameter name comes from the JetterAccessAdapter constants, which
 * CreateOnlineAccess reads. The two enum parameters offer every name of their enum as a choice,
 * and the two numeric ones use an Int32Converter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;
using Jetter.Jet64DotNet;

namespace BrideVik.EndPointAccessAdapter.Jetter
{
    /// <summary>
    /// Describes the connection settings of a Jetter controller; the end point address is its IP
    /// address.
    /// </summary>
    public class JetterAccessSupport : MarshalByRefObject, IEndPointAccessSupport
    {
        public IEnumerable<OnlineNamedParameterDescription> GetParameterDescriptions(IEndPointAdapterFeedbackContext feedbackContext)
        {
            // A new list is built on each call. Defaults are given as text, and the enum defaults
            // use ToString so they equal one of the offered names.
            return new List<OnlineNamedParameterDescription>
            {
                new OnlineNamedParameterDescription(JetterAccessAdapter.ControllerTypeParameter, "Controller type", NamedParameterType.PredefinedValues, null,
                    Jet32.JET32CONTROLLERTYPEDotNet.JGC_4_35XX.ToString(), GetStandardValues(typeof(Jet32.JET32CONTROLLERTYPEDotNet))),
                new OnlineNamedParameterDescription(JetterAccessAdapter.InterfaceParameter, "Interface", NamedParameterType.PredefinedValues, null,
                    Jet32.JET32INTERFACEDotNet.JET32INTERFACE_TCPIP.ToString(), GetStandardValues(typeof(Jet32.JET32INTERFACEDotNet))),
                new OnlineNamedParameterDescription(JetterAccessAdapter.TimeoutInMillisecondsParameter, "Timeout (ms)", NamedParameterType.UseConverter, new Int32Converter(), "200"),
                new OnlineNamedParameterDescription(JetterAccessAdapter.MaxDistanceParameter, "Max. register gap within one block read", NamedParameterType.UseConverter, new Int32Converter(), "5")
            };
        }

        /// <summary>
        /// Every parameter value is accepted without inspection.
        /// </summary>
        public bool IsParameterValid(IEndPointAdapterFeedbackContext feedbackContext, OnlineNamedParameter parameter)
        {
            return true;
        }

        public DataPointIdentificationType GetDataPointIdentificationType()
        {
            return DataPointIdentificationType.Address;
        }

        private static List<StandardValue> GetStandardValues(Type enumType)
        {
            // Uses each enum name as both value and display text, in the order Enum.GetNames
            // returns.
            return Enum.GetNames(enumType).Select(name => new StandardValue(name, name)).ToList();
        }
    }
}
