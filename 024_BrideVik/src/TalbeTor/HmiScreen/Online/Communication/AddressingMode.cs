using System.Runtime.CompilerServices;

namespace TalbeTor.HmiScreen.Online.Communication
{
    /// <summary>
    /// Defines options for the address mode
    /// </summary>
    public enum AddressingMode
    {
        /// <summary>
        /// The symbolic address
        /// </summary>
        Symbolic,
        /// <summary>
        /// The register address
        /// </summary>
        Register
    }
}
