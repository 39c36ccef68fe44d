namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents the type of an activity.
    /// </summary>
    public enum ActivityLogType
    {
        /// <summary>
        /// The activity is used to process informations.
        /// </summary>
        Info = 0,

        /// <summary>
        /// The activity is used to process warnings.
        /// </summary>
        Warning = 1,
        
        /// <summary>
        /// The activity is used to process errors.
        /// </summary>
        Error = 2,

        /// <summary>
        /// The activity is used to process debug informations.
        /// </summary>
        Debug = 3
    }
}
