namespace BrideVik.ApplicationServer.Core.DomainLogic.AccessControl
{
    /// <summary>
    /// Outcome of checking a user's control password before values are written.
    /// </summary>
    public enum IsControlGrantedResult
    {
        Success,
        InvalidPassword,
        /// <summary>Blocked after too many wrong control passwords.</summary>
        UserForbidden
    }
}
