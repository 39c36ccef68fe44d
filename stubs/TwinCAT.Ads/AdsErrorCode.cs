// Stand-in for TwinCAT.Ads.AdsErrorCode (Beckhoff TwinCAT.Ads): the return codes the driver and the stand-in device use.
namespace TwinCAT.Ads
{
    public enum AdsErrorCode
    {
        NoError = 0,
        TargetPortNotFound = 6,
        LowInstallLevel = 16,
        DeviceServiceNotSupported = 1793,
        DeviceInvalidGroup = 1794,
        DeviceInvalidOffset = 1795
    }
}
