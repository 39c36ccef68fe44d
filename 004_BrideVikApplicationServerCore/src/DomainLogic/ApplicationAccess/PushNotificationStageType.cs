namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess
{
    /// <summary>
    /// How far a push notification got: not yet offered, offered to the devices for pickup, or
    /// also pushed through the portal because a device did not confirm in time.
    /// </summary>
    public enum PushNotificationStageType
    {
        NotSend,
        Send,
        FallbackSend
    }
}
