using System;

namespace BrideVik.EndPointAccessAdapter.Interfaces
{
    /// <summary>
    /// Constants of the Endpoint Access Adapter Framework </summary>
    public class Constants
    {
        /// <summary>
        /// Version of this interface API, only patch has to be changed </summary>
        public const String InterfaceVersion = "1.8.0.0";
    }
}
