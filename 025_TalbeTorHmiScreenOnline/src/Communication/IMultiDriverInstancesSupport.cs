namespace TalbeTor.HmiScreen.Online.Communication
{
    /// <summary>
    /// Enables the support for multi driver instances.
    /// </summary>
    /// <remarks>
    /// If a driver supports this interface, its instances can applied with different parameters.
    /// </remarks>
    public interface IMultiDriverInstancesSupport
    {
        /// <summary>
        /// Applies the parameter string for this instance, so separate instances of one driver can
        /// run with different settings.
        /// </summary>
        void Initialize(string param);
    }
}
