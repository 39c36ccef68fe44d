/*
 * Carries what the email dispatcher needs from the application: app and gateway names, the current
 * email settings, access-protected objects and a display text provider. It also relays test email
 * requests. SendTestEmail raises an event whose handler fills in an error text, and that text is
 * returned to the caller.
 */
namespace BrideVik.ApplicationServer.Standard.MessageHandling.EmailNotification
{
  using System;
  using System.Collections.Generic;

  using BrideVik.ApplicationServer.Interfaces;
  using BrideVik.ApplicationServer.Standard.Annotations;

  public class EmailDispatcherContext
  {
    private volatile string m_LanguageId;
    internal MessageDisplayTextProvider DisplayProvider { get; }
    public string AppName { get; }
    public string GatewayName { get; }
    /// <summary>
    /// Settable at runtime. The dispatcher rebuilds its SMTP client when a different settings
    /// object is assigned here.
    /// </summary>
    public EmailSettings EmailsSettings { get; set; }
    public IEnumerable<AccessProtectedObjectData> AccessProtectedObjects { get; }
    public event EventHandler<SendTestEmailRequestedArgs> SendTestEmailRequested;

    public EmailDispatcherContext([NotNull] EmailSettings emailsSettings, string languageId, string gatewayName, string appName, [NotNull] PresentationData presentationData, [NotNull] ITextService textService, IEnumerable<AccessProtectedObjectData> accessProtectedObjectDatas)
    {
      if (textService == null)
      {
        throw new ArgumentNullException(nameof(textService));
      }

      this.EmailsSettings = emailsSettings;
      this.AppName = appName;
      this.GatewayName = gatewayName;
      m_LanguageId = languageId;
      this.DisplayProvider = new MessageDisplayTextProvider(languageId, presentationData, textService);
      this.AccessProtectedObjects = accessProtectedObjectDatas;
    }

    /// <summary>
    /// Updates the stored id and forwards it to the display provider, so later email texts use the
    /// new language.
    /// </summary>
    public void SetLanguageId(string languageId)
    {
      m_LanguageId = languageId;
      this.DisplayProvider.SetLanguageId(m_LanguageId);
    }

    public string SendTestEmail(EmailSettings data, string toAddress)
    {
      var args = new SendTestEmailRequestedArgs(data, toAddress);
      try
      {
        this.SendTestEmailRequested?.Invoke(this, args);
        // Null when a handler succeeded or when no handler is attached. With several handlers, the
        // last ErrorText written wins.
        return args.ErrorText;
      }
      catch (Exception e)
      {
        AppTracer.WriteLine(e);
        // Exceptions thrown by a handler come back as their message instead of propagating.
        return e.Message;
      }
    }

    public sealed class SendTestEmailRequestedArgs : EventArgs
    {
      public EmailSettings EmailsSettingsData { get; }
      public string ToAddress { get; }
      public string ErrorText { get; set; }

      public SendTestEmailRequestedArgs(EmailSettings data, string toAddress)
      {
        this.EmailsSettingsData = data;
        this.ToAddress = toAddress;
      }
    }
  }
}
