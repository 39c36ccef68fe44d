/*
 * Mutable SMTP connection and message settings. The dispatcher sends no mail when the host or user
 * name is missing, and uses a default subject when none is set.
 */
namespace BrideVik.ApplicationServer.Standard.MessageHandling.EmailNotification
{
  public class EmailSettings
  {
    public string SmtpHost { get; set; }
    public int SmtpPort { get; set; }
    public bool SmtpIsSslEnabled { get; set; }
    public string SmtpUserName { get; set; }
    public string SmtpPassword { get; set; }
    public string SenderEmailAddress { get; set; }
    public string EmailSubject { get; set; }
    public string MessageLanguageId { get; set; }
    public EmailRecipient[] EmailRecipients { get; set; }

    public EmailSettings()
    {
    }
  }
}
