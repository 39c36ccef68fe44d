/*
 * Carries one online item's description, integer value, extra object value and quality.
 */
namespace TalbeTor.HmiScreen.Online.Communication
{
    public interface IOnlineValue
    {
        OnlineValueDescription Description { get; }
        int Value { get; set; }
        object ExtendedValue { get; set; }
        OnlineValueQuality Quality { get; set; }
    }
}
