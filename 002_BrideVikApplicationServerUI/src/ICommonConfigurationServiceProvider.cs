using BrideVik.ApplicationServer.Configuration.Interfaces;

namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// Hands out the common configuration service; may return a new channel after a fault.
    /// </summary>
    public interface ICommonConfigurationServiceProvider
    {
        ICommonConfigurationService GetCommonConfigurationService();
    }
}
