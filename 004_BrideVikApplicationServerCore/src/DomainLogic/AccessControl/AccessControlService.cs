/*
 * Decides whether a call that carries a user token from a sender address may reach its
 * application. It also passes control-password checks and suspicious-address queries to helpers it
 * creates and owns. IsAccessAllowed checks in a fixed order: the license must be usable, the
 * sender address must not be blocked, the token must resolve to a user whose stored password
 * matches, and that user's application must exist. Only a token that fails to resolve records a
 * bad call against the sender address. Users and applications are read from the shared
 * ApplicationServiceCollection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess;

namespace BrideVik.ApplicationServer.Core.DomainLogic.AccessControl
{
  public sealed class AccessControlService
  {
    private readonly SuspiciousIpAddressCollection m_SuspiciousIpAddresses;
    private readonly ApplicationServiceCollection m_ApplicationContext;
    private readonly LicenseStateManager m_LicenseStateManager;
    private readonly InvalidControlPasswordListener m_InvalidControlPasswordListener;
    private readonly string m_DataDirectory;

    internal AccessControlService(string dataDirectory, ApplicationServiceCollection applicationContext, LicenseStateManager licenseStateManager)
    {
      if (dataDirectory == null) throw new ArgumentNullException("dataDirectory");
      if (applicationContext == null) throw new ArgumentNullException("applicationContext");
      if (licenseStateManager == null) throw new ArgumentNullException("licenseStateManager");
      m_DataDirectory = dataDirectory;
      m_ApplicationContext = applicationContext;
      m_LicenseStateManager = licenseStateManager;
      m_SuspiciousIpAddresses = new SuspiciousIpAddressCollection();
      m_InvalidControlPasswordListener = new InvalidControlPasswordListener();
    }

    /// <summary>
    /// Every false return leaves both out values null, so a caller can test either one; only a true
    /// result sets both.
    /// </summary>
    public bool IsAccessAllowed(string userToken, string senderIpAddress, out ApplicationService applicationService, out User user)
    {
      // A missing address is replaced so that bad calls from unknown senders still share one
      // dictionary key; a null key would make the collection's lookup throw.
      if (senderIpAddress == null)
        senderIpAddress = "Unknown";
      applicationService = null;
      user = null;

      // DCS-10022
      if (!m_LicenseStateManager.IsLicenseUsable())
      {
        return false;
      }

      if (!m_SuspiciousIpAddresses.IsIpAddressAllowed(senderIpAddress))
      {
        // Check whether IP address is blocked.
        return false;
      }

      user = GetUserFromUserToken(userToken);
      if (user == null)
      {
        // Only an unresolvable token or a wrong password counts as a bad call; license and block
        // refusals record nothing.
        lock (m_SuspiciousIpAddresses)
        {
          m_SuspiciousIpAddresses.RegisterBadCall(senderIpAddress);
        }

        return false;
      }

      lock (user)
      {
        // The access time is stamped before the application lookup, so it changes even when access
        // is then refused.
        user.LastAccessedOn = DateTime.Now;
      }
      applicationService = m_ApplicationContext.GetApplication(user.ApplicationGuid);
      if (applicationService == null)
      {
        // Clearing the user keeps the rule that a false result returns no user.
        user = null;
        return false;
      }

      return true;
    }

    public IsControlGrantedResult IsControlGranted(User user, string enteredControlPassword)
    {
      return m_InvalidControlPasswordListener.IsControlGranted(user, enteredControlPassword);
    }

    public IEnumerable<SuspiciousIpAddress> GetSuspiciousIpAddresses()
    {
      return m_SuspiciousIpAddresses;
    }

    public void ClearSuspiciousIpAddress(string address)
    {
      // A null or empty address clears the whole list rather than one entry.
      if (string.IsNullOrEmpty(address))
      {
        m_SuspiciousIpAddresses.ClearAll();
        return;
      }

      m_SuspiciousIpAddresses.ClearIpAddress(address);
    }

    public DateTime GetSuspiciousIpAddressesLastModifiedOn()
    {
      return m_SuspiciousIpAddresses.LastModifiedOn;
    }

    public bool IsIpAddressAllowed(string ipAddress)
    {
      if (string.IsNullOrEmpty(ipAddress)) return true;
      return m_SuspiciousIpAddresses.IsIpAddressAllowed(ipAddress);
    }

    private User GetUserFromUserToken(string userToken)
    {
      int userId;
      string password;
      if (GetUserFromUserToken(userToken, out userId, out password))
      {
        User user = m_ApplicationContext.GetUser(userId);

        // The password comparison is exact and case-sensitive; an unknown id or a mismatch gives
        // null.
        if (user != null && password == user.Password)
          return user;
      }

      return null;
    }

    private bool GetUserFromUserToken(string userToken, out int userId, out string password)
    {
      userId = 0;
      password = null;

      if (string.IsNullOrEmpty(userToken))
      {
        return false;
      }

      // Tokens split at the first '#': "42#a#b" gives id 42 and password "a#b", and "42#" gives an
      // empty password. "#x" fails because the id part must be non-empty. NumberStyles.Any also
      // accepts surrounding whitespace and a sign, so " 42 #x" parses as 42.
      int pos = userToken.IndexOf('#');
      if (pos > 0 && int.TryParse(userToken.Substring(0, pos), NumberStyles.Any, CultureInfo.InvariantCulture, out userId))
      {
        password = userToken.Substring(pos + 1, userToken.Length - pos - 1);
        return true;
      }

      return false;
    }
  }
}
