using System.Runtime.CompilerServices;


namespace TalbeTor.HmiScreen.Online.Communication
{
    /// <summary>
    /// Describes an interface through which a driver can announce that it allows the creation of multiple instances
    /// </summary>
    public interface IMultiDriverInstancesSupport
    {
        /// <summary>
        /// Receives a parameter string for each driver instance; its format is up to the driver.
        /// </summary>
        void Initialize(string param);
    }
}
