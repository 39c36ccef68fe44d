/*
 * One mail recipient; UserRole decides which messages it may receive.
 */
namespace BrideVik.ApplicationServer.Standard.MessageHandling.EmailNotification
{
  public class EmailRecipient
  {
    public string EmailAddress { get; set; }
    public string UserRole { get; set; }

    public EmailRecipient()
    {
    }
  }
}
