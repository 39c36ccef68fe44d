using System;

namespace BrideVik.Online.OpcUa.Standard
{
  /// <summary>
  /// Provides specific short-lived OPC UA communication settings.
  /// </summary>
  public class OpcUaCommunicationConfig
  {
    /// <summary>
    /// Gets the URI.
    /// </summary>
    public string Uri { get; private set; }

    /// <summary>
    /// Gets the node addressing mode.
    /// </summary>
    public NodeAddressingMode NodeAddressingMode { get; private set; }

    /// <summary>
    /// Gets the security mode.
    /// </summary>
    public SecurityMode SecurityMode { get; private set; }

    /// <summary>
    /// Gets the name of client certificate file.
    /// </summary>
    public string ClientCertificateName { get; private set; }

    /// <summary>
    /// Gets the user name.
    /// </summary>
    public string UserName { get; private set; }

    /// <summary>
    /// Gets the password.
    /// </summary>
    public string Password { get; private set; }

    /// <summary>
    /// Gets a value indicating whether to use domain checks.
    /// </summary>
    public bool UseDomainChecks { get; private set; }

    /// <summary>
    /// Gets a value indicating whether to auto accept untrusted certificates.
    /// </summary>
    public bool AutoAcceptUntrustedCertificates { get; private set; }

    /// <summary>
    /// Gets the timeout in milliseconds.
    /// </summary>
    /// <value>
    /// The timeout in milliseconds.
    /// </value>
    public int TimeoutInMilliseconds { get; private set; }

    /// <summary>
    /// Only uri is checked; every other argument is stored as given, so null credentials, a null
    /// certificate name, or a zero or negative timeout pass through unchanged.
    /// </summary>
    public OpcUaCommunicationConfig(
      string uri,
      NodeAddressingMode namingMode,
      SecurityMode securityMode,
      bool useDomainChecks,
      bool autoAcceptUntrustedCertificates,
      string clientCertificateName,
      string userName,
      string password,
      int timeoutInMilliseconds)
    {
      // A null uri throws here rather than failing later at connect time; an empty string is still
      // accepted.
      if (uri == null)
        throw new ArgumentNullException(nameof(uri));

      this.Uri = uri;
      // The namingMode parameter fills NodeAddressingMode; the differing names refer to the same
      // setting.
      this.NodeAddressingMode = namingMode;
      this.SecurityMode = securityMode;
      this.UseDomainChecks = useDomainChecks;
      this.AutoAcceptUntrustedCertificates = autoAcceptUntrustedCertificates;
      this.ClientCertificateName = clientCertificateName;
      this.UserName = userName;
      // The password is held as a plain string for the lifetime of this object.
      this.Password = password;
      this.TimeoutInMilliseconds = timeoutInMilliseconds;
    }
  }
}
