/*
 * Device notification kinds; None is 0, so an unassigned field of this type reads as None.
 */
namespace BrideVik.Web.Interfaces
{
    public enum DeviceNotificationType
    {
        None = 0,
        Wns = 1,
        Apn = 2,
        Gcm = 3,
        ApnDevelopment = 4
    }
}
