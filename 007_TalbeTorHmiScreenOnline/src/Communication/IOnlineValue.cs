namespace TalbeTor.HmiScreen.Online.Communication
{
  /// <summary>
  /// IOnlineValue
  /// </summary>
  public interface IOnlineValue
  {
    /// <summary>
    /// Online value description
    /// </summary>
    OnlineValueDescription Description { get; }

    /// <summary>
    /// Value
    /// </summary>
    int Value { get; set; }

    /// <summary>
    /// Direct typed value (only in outbound direction, may be null)
    /// </summary>
    object ExtendedValue { get; set; }

    /// <summary>
    /// Value quality information
    /// </summary>
    OnlineValueQuality Quality { get; set; }
  } // IOnlineValue
}   // namespace TalbeTor.HmiScreen.Online.Communication
