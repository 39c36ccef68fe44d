namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// This defines the service period for 'renewable' subscriptions.
    /// </summary>
    public enum ServiceFeeUnitType
    {
        /// <summary>
        /// Only unit so far; add new units after it so stored values keep their meaning.
        /// </summary>
        Month = 0
    }
}
