using System;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.Online.ControlLogix.Standard;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.EndPointAccessAdapter.ControlLogix
{
    /// <summary>
    /// Reads and writes Logix tags by name ("Tag", "Tag.3" for a bit, "Array(5)" for five
    /// elements); the end point address is the controller's IP address.
    /// </summary>
    public class ControlLogixAccessAdapter : SymbolicAccessAdapterBase
    {
        /// <summary>
        /// These names must equal the ones in ControlLogixAccessSupport.GetParameterDescriptions.
        /// </summary>
        public const String CpuTypeParameter = "CpuType";
        public const String PortParameter = "Port";
        public const String ProcessorPathParameter = "ProcessorPath";
        public const String SocketTimeoutMillisecondsParameter = "SocketTimeoutMilliseconds";

        protected override IOnlineAccessDriver CreateOnlineAccess()
        {
            var extendedParameters = new ControlLogixControllerConfig.ExtendedParameters
            {
                SocketTimeoutMilliseconds = GetParameter(SocketTimeoutMillisecondsParameter, 2000)
            };
            return new ControlLogixOnlineAccess(new ControlLogixControllerConfig(
                GetParameter(CpuTypeParameter, CpuType.ControlLogix),
                Address,
                GetParameter(PortParameter, 44818),
                GetParameter(ProcessorPathParameter, "1,0"),
                extendedParameters));
        }
    }
}
