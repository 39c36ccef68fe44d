namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess
{
    /// <summary>
    /// One operator device a push notification is meant for, and whether it confirmed receipt.
    /// </summary>
    public class UdpNotificationUser
    {
        public UdpNotificationUser(string userName)
        {
            UserName = userName;
        }

        public string UserName { get; }

        public bool IsReceiveConfirmed { get; set; }
    }
}
