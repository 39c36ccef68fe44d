/*
 * Declares a factory that hands out a configuration service and releases it again.
 */
namespace BrideVik.ApplicationServer.Configuration.Interfaces
{
    public interface IConfigurationServiceFactory
    {
        /// <summary>
        /// Typed as object, so callers must cast to the contract they expect.
        /// </summary>
        object GetConfigurationService();

        /// <summary>
        /// Takes no argument, so it cannot name which instance it releases.
        /// </summary>
        void ReleaseConfigurationService();
    }
}
