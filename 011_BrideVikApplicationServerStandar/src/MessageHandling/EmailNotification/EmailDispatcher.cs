/*
 * Sends email notifications for log messages. Log events flagged as email relevant are queued by
 * the event handler and consumed by one long-running background task. For each job the task builds
 * a plain-text body, picks the recipients whose user role the access provider allows for that
 * message, and sends one mail per recipient over a cached SmtpClient, which is rebuilt whenever
 * the context's EmailsSettings object is replaced. Test mails requested through the context are
 * sent synchronously on the caller's thread with a fresh client. Dispose unhooks both events,
 * completes the queue and disposes the client, and the loop task then disposes the queue.
 */
namespace BrideVik.ApplicationServer.Standard.MessageHandling.EmailNotification
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using System.Net;
  using System.Net.Mail;
  using System.Text;
  using System.Threading;
  using System.Threading.Tasks;

  using BrideVik.ApplicationServer.Interfaces;
  using BrideVik.ApplicationServer.Standard.Annotations;
  using BrideVik.ApplicationServer.Standard.Diagnosis;

  internal sealed class EmailDispatcher
  {
    private readonly ILogMessageEventNotifier m_LogMessageEventNotifier;
    /// <summary>
    /// The log event handler adds to this queue and the loop task consumes it. Dispose completes
    /// it, and the loop disposes it when it ends.
    /// </summary>
    private readonly BlockingCollection<LogMessageJob> m_EmailJobs;

    private readonly Task m_LoopTask;
    private SmtpClient m_SmtpClient;
    /// <summary>
    /// The settings object the current m_SmtpClient was built from. It is compared by reference
    /// with the context's settings to decide whether the client can be reused.
    /// </summary>
    private EmailSettings m_EmailsSettingsData;
    private readonly EmailDispatcherContext m_EmailDispatcherContext;

    private readonly AccessControlProvider m_AccessControlProvider;
    private readonly IDiagnosisAccess m_DiagnosisAccess;
    /// <summary>
    /// Set under the lock in Dispose, and read by the loop before and after each dequeued job.
    /// </summary>
    private bool m_IsDisposing;

    public EmailDispatcher([NotNull] EmailDispatcherContext emailDispatcherContext, [NotNull] ILogMessageEventNotifier logMessageEventNotifier, [NotNull] IDiagnosisAccess diagnosisAccess)
    {
      m_EmailDispatcherContext = emailDispatcherContext ?? throw new ArgumentNullException(nameof(emailDispatcherContext));
      m_LogMessageEventNotifier = logMessageEventNotifier ?? throw new ArgumentNullException(nameof(logMessageEventNotifier));
      m_EmailJobs = new BlockingCollection<LogMessageJob>();
      m_AccessControlProvider = new AccessControlProvider(emailDispatcherContext.AccessProtectedObjects, AccessProtectedObjectScope.Alarms);
      m_LogMessageEventNotifier.LogMessageEventOccurred += this.M_ActualMessages_LogMessageEventOccurred;
      m_EmailDispatcherContext.SendTestEmailRequested += this.M_EmailDispatcherContext_SendTestEmailRequested;
      m_LoopTask = this.WriteLoopAsync();
      m_DiagnosisAccess = diagnosisAccess ?? throw new ArgumentNullException(nameof(diagnosisAccess));
    }

    public void Dispose()
    {
      m_LogMessageEventNotifier.LogMessageEventOccurred -= this.M_ActualMessages_LogMessageEventOccurred;
      m_EmailDispatcherContext.SendTestEmailRequested -= this.M_EmailDispatcherContext_SendTestEmailRequested;
      lock (this)
      {
        m_IsDisposing = true;
        // CompleteAdding lets GetConsumingEnumerable end once the queue is drained, so the loop
        // task can finish.
        m_EmailJobs.CompleteAdding();
        try
        {
          m_SmtpClient?.Dispose();
        }
        catch (Exception e)
        {
          AppTracer.WriteLine(e);
        }
      }
    }

    private void M_ActualMessages_LogMessageEventOccurred(object sender, LogMessageEventOccurredEventArgs e)
    {
      if (e.IsEmailRelevant())
      {
        m_EmailJobs.Add(new LogMessageJob(e));
      }
    }

    private void M_EmailDispatcherContext_SendTestEmailRequested(object sender, EmailDispatcherContext.SendTestEmailRequestedArgs e)
    {
      e.ErrorText = SendTestEmail(e.EmailsSettingsData, e.ToAddress);
    }

    private Task WriteLoopAsync()
    {
      return Task.Factory.StartNew(() =>
      {
        try
        {
          while (!m_IsDisposing)
          {
            // Blocks until a job arrives or adding is completed.
            foreach (var job in m_EmailJobs.GetConsumingEnumerable())
            {
              if (m_IsDisposing)
              {
                break;
              }

              SmtpClient smtpClient;
              EmailSettings settingsData;
              lock (this)
              {
                smtpClient = this.GetSmtpClient();
                // This break, and the recipient check below, leave the foreach and drop the
                // dequeued job unsent. Unless disposing, the outer while re-enters the consuming
                // enumeration and waits for the next job.
                if (smtpClient == null) break;
                // The settings are captured under the same lock as the client, so the pair stays
                // consistent for this job.
                settingsData = m_EmailsSettingsData;
              }

              // ReSharper disable once PossibleNullReferenceException
              if (settingsData?.EmailRecipients == null)
              {
                break;
              }

              var emailSubject = settingsData.EmailSubject;
              if (string.IsNullOrEmpty(emailSubject))
              {
                // Falls back to a localized default subject when none is configured.
                emailSubject = m_EmailDispatcherContext.DisplayProvider.GetSystemText("ApplicationServerStandard.EmailDispatcher.DefaultEmailSubject");
              }

              var messageBody = this.BuildMessageBody(job);

              var recipients = this.GetGrantedRecipients(settingsData.EmailRecipients, job.MessageData);
              // Sending happens outside the lock, so Dispose is not held up by a slow SMTP server.
              SendEmails(m_DiagnosisAccess, smtpClient, recipients, settingsData.SenderEmailAddress, emailSubject, messageBody);
            }
          }
        }
        catch (Exception e)
        {
          AppTracer.WriteLine(e);
        }

        // The queue is disposed here, after the loop ends, rather than in Dispose, so the consumer
        // never enumerates a disposed collection.
        m_EmailJobs.Dispose();
      }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
    }

    /// <summary>
    /// The body lists the base message, the gateway, the app, and then one entry per message table
    /// column except ExtraDetails. Each value is formatted in the current culture.
    /// </summary>
    private string BuildMessageBody(LogMessageJob job)
    {
      var sb = new StringBuilder();
      sb.AppendLine(m_EmailDispatcherContext.DisplayProvider.GetSystemText("ApplicationServerStandard.EmailDispatcher.BaseMessage"));
      sb.AppendLine();
      this.AppendItem(sb, m_EmailDispatcherContext.DisplayProvider.GetSystemText("ApplicationServerStandard.EmailDispatcher.Gateway"), m_EmailDispatcherContext.GatewayName);
      sb.AppendLine();
      this.AppendItem(sb, m_EmailDispatcherContext.DisplayProvider.GetSystemText("ApplicationServerStandard.EmailDispatcher.App"), m_EmailDispatcherContext.AppName);
      sb.AppendLine();

      var columnTypes = new List<MessageTableColumnType>(Enum.GetValues(typeof(MessageTableColumnType)).Cast<MessageTableColumnType>());
      columnTypes.Remove(MessageTableColumnType.ExtraDetails); // not supported for email messages

      foreach (var messageColumnType in columnTypes)
      {
        this.AppendItem(sb, m_EmailDispatcherContext.DisplayProvider.GetColumnHeaderText(messageColumnType), m_EmailDispatcherContext.DisplayProvider.GetFormattedColumnValue(job, messageColumnType, CultureInfo.CurrentCulture));
        sb.AppendLine();
      }

      return sb.ToString();
    }

    /// <summary>
    /// Writes the name and a colon on one line, then the value on the next. An empty or null value
    /// becomes ---, so a name N with an empty value yields the lines N: and ---.
    /// </summary>
    private void AppendItem(StringBuilder sb, string name, string value)
    {
      sb.Append(name);
      sb.AppendLine(":");
      if (string.IsNullOrEmpty(value))
      {
        sb.Append("---");
      }

      sb.AppendLine(value);
    }

    [CanBeNull]
    private SmtpClient GetSmtpClient()
    {
      lock (this)
      {
        // EmailSettings has no equality overload, so == compares references. Editing properties of
        // the same settings object keeps the old client, while assigning a new object makes the
        // next job rebuild it.
        if (m_SmtpClient != null && m_EmailDispatcherContext.EmailsSettings == m_EmailsSettingsData)
        {
          return m_SmtpClient;
        }

        try
        {
          // dispose old one
          m_SmtpClient?.Dispose();
        }
        catch (Exception e)
        {
          AppTracer.WriteLine(e);
        }

        m_EmailsSettingsData = m_EmailDispatcherContext.EmailsSettings;
        if (m_EmailsSettingsData != null)
        {
          // A missing host or user name yields no client, and the loop then drops the job.
          if (string.IsNullOrEmpty(m_EmailsSettingsData.SmtpHost) || string.IsNullOrEmpty(m_EmailsSettingsData.SmtpUserName))
          {
            return null;
          }

          // create new one
          m_SmtpClient = CreateSmtpClient(m_EmailsSettingsData);
          return m_SmtpClient;
        }

        return null;
      }
    }

    /// <summary>
    /// Returns null if construction throws; the exception is only traced.
    /// </summary>
    private static SmtpClient CreateSmtpClient([NotNull] EmailSettings data)
    {
      try
      {
        var host = data.SmtpHost;
        return new SmtpClient
        {
          Host = host,
          Port = data.SmtpPort,
          Credentials = new NetworkCredential(data.SmtpUserName, data.SmtpPassword),
          EnableSsl = data.SmtpIsSslEnabled,
          DeliveryMethod = SmtpDeliveryMethod.Network
        };
      }
      catch (Exception exception)
      {
        AppTracer.WriteLine(exception);
      }

      return null;
    }

    /// <summary>
    /// Every recipient is tried, even after a failure. Only the last error text is reported to
    /// diagnosis: with three recipients where the first two fail, only the second failure's message
    /// appears.
    /// </summary>
    private static void SendEmails(IDiagnosisAccess diagnosisAccess, SmtpClient smtpClient, IEnumerable<string> emailRecipients, string fromAddress, string subject, string messageBody)
    {
      string lastError = null;

      foreach (var address in emailRecipients)
      {
        var errorText = SendEmail(smtpClient, fromAddress, address, subject, messageBody);
        if (!string.IsNullOrEmpty(errorText))
        {
          lastError = errorText;
          // just try the next recipient
        }
      }

      if (!string.IsNullOrEmpty(lastError))
      {
        MessageDiagnosisHelper.SetGeneralError(diagnosisAccess, "Errors while sending emails: " + lastError);
      }
    }

    /// <summary>
    /// Uses a fresh client built from the passed settings rather than the cached one, and disposes
    /// it afterwards. Returns null on success, or the exception message on failure.
    /// </summary>
    private static string SendTestEmail(EmailSettings data, string toAddress)
    {
      try
      {
        using (var client = CreateSmtpClient(data))
        {
          return SendEmail(client, data.SenderEmailAddress, toAddress, "Test", "Test");
        }
      }
      catch (Exception e)
      {
        AppTracer.WriteLine(e);
        return e.Message;
      }
    }

    /// <summary>
    /// Returns null on success and the exception message on failure. From and Sender are the same
    /// address, and subject, headers and body are UTF-8 plain text.
    /// </summary>
    private static string SendEmail(SmtpClient smtpClient, string fromAddress, string toAddress, string subject, string messageBody)
    {
      try
      {
        AppTracer.WriteLine("Sending message email from " + fromAddress + " to " + toAddress + "...");

        var m_MailMessage = new MailMessage(new MailAddress(fromAddress), new MailAddress(toAddress)) { SubjectEncoding = Encoding.UTF8, HeadersEncoding = Encoding.UTF8, BodyEncoding = Encoding.UTF8, Subject = subject, Body = messageBody, Sender = new MailAddress(fromAddress), Priority = MailPriority.Normal, IsBodyHtml = false };
        smtpClient.Send(m_MailMessage);
      }
      catch (Exception e)
      {
        AppTracer.WriteLine(e);
        return e.Message;
      }

      return null;
    }

    // ReSharper disable once ReturnTypeCanBeEnumerable.Local
    private IEnumerable<string> GetGrantedRecipients([NotNull] EmailRecipient[] settingsDataEmailRecipients, MessageData messageData)
    {
      var grantedRecipients = new List<string>();
      if (!settingsDataEmailRecipients.AnyAllowNull())
      {
        return grantedRecipients;
      }

      foreach (var recipient in settingsDataEmailRecipients)
      {
        if (m_AccessControlProvider.IsUserRoleAllowed(messageData.Id, recipient.UserRole))
        {
          grantedRecipients.Add(recipient.EmailAddress);
        }
      }

      return grantedRecipients;
    }
  }
}
