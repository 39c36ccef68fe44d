namespace BrideVik.Web.Interfaces
{
    public enum UserIdType
    {
        /// <summary>
        /// The UserId refers to an administrator user.
        /// </summary>
        AdminUser = 0,

        /// <summary>
        /// The UserId refers to a partner user (portal).
        /// </summary>
        PartnerUser = 1,

        /// <summary>
        /// The UserId refers to an account user (gateway).
        /// </summary>
        AccountUser = 2
    }
}
