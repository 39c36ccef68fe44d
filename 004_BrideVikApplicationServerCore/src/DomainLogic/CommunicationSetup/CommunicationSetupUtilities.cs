/*
 * Sets up and tears down what the host needs before a gateway can accept HTTPS calls: a
 * certificate pair in the store, an http.sys URL reservation and SSL binding made by running
 * netsh, an inbound Windows Firewall rule created through the firewall COM objects, and UPnP port
 * forwarding through a ConnectivityManager. Install and uninstall requests go through
 * ExcecuteCommunicationSetups, which filters the requested setups by GatewayOperationMode and
 * afterwards refreshes static volatile flags through UpdateStates. The Is... getters only read
 * those flags, so they report the state as of the last update. When the process lacks admin
 * rights, TryAdministratorCmd relaunches the executable with an "adminCmd=" argument whose
 * parameter text comes from BuildSetupCommunicationParameters, and the elevated process parses it
 * back in ExecuteAdministratorCmd. Certificate lookups are cached per certificate guid under a
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.Certificate;
using BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.HttpNamespaceManager;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.Settings;
using BrideVik.Web.ApiClient;
using BrideVik.Web.Interfaces;
using X509Certificate = System.Security.Cryptography.X509Certificates.X509Certificate;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup
{
  public static class CommunicationSetupUtilities
  {
    public static readonly object GlobalOperationLock = new object();

    // Rule names
    private const string m_FirewallPortRuleName = "Unified-E Server";

    #region Installation state check

    // Port Forwarding
    private static volatile bool m_IsPortReservationInstalled;

    // Https Cert
    private static volatile bool m_IsHttpsCertInstalled;

    // Windows Firewall
    private static volatile bool m_IsPortFirewallExceptionInstalled;

    // Certificates
    private static volatile bool m_AreCertificatesInstalled;
    /// <summary>
    /// Set only by UpdateCertificates: true when both cached certificates exist and both expire
    /// after the moment that update ran.
    /// </summary>
    private static volatile bool m_AreCertificatesValid;

    // App-Guid from Unified-E server at the moment of call Bind, which binds certificate to port.
    private const string m_HttpBindingAppGuid = "{0C413F6C-035D-4C8F-902A-15A9FCF7136C}";

    /// <summary>
    /// Client certificate info for m_CachedCertificateGuid; null when the certificate is absent or
    /// its lookup threw.
    /// </summary>
    private static volatile CertificateInfo m_CachedClientCertificateInfo;
    private static volatile CertificateInfo m_CachedRootCertificateInfo;
    /// <summary>
    /// The guid the two cached infos belong to; AreCertificatesIntalled and AreCertificatesValid
    /// compare against it to decide whether to reload.
    /// </summary>
    private static volatile string m_CachedCertificateGuid;

    /// <summary>
    /// Guards the three cache fields and the two certificate flags so they are written as one set;
    /// C# locks are reentrant, so UpdateCertificates can call RefreshCertificateCache while already
    /// holding it.
    /// </summary>
    private static object m_CertificateCacheLock = new object();

    /// <summary>
    /// Names here are matched by Enum.Parse against the text after "adminCmd="; a new member also
    /// needs a case in ExecuteAdministratorCmd, whose default branch throws NotSupportedException.
    /// </summary>
    public enum AdminCmdType
    {
      ExcecuteCommunicationSetups,
    }

    /// <summary>
    /// A null setups list refreshes every cached flag, the certificate cache included.
    /// </summary>
    public static void UpdateStates(string certificateGuid, int port, IEnumerable<CommunicationSetupType> setups = null)
    {
      // The certificate refresh reads the certificate store, so passing only the setups that
      // changed, as ExcecuteCommunicationSetups does, skips it when certificates were not touched.
      if ((setups == null) || (setups.Contains(CommunicationSetupType.Certificate)))
        UpdateCertificates(certificateGuid);

      if ((setups == null) || (setups.Contains(CommunicationSetupType.HttpsCertificateBinding)))
        UpdateIsHttpSslCertInstalled(port);

      if ((setups == null) || (setups.Contains(CommunicationSetupType.HttpNamespaceReservation)))
        UpdateIsPortInstalled(port);

      if ((setups == null) || (setups.Contains(CommunicationSetupType.PortFirewallException)))
        UpdateIsFirewallPortExceptionInstalled(port);
      // (Port forwarding installation state can't be determined by client gateway instance)
    }

    // Windows Firewall
    public static bool IsFirewallPortExceptionInstalled()
    {
      // Returns the value from the last UpdateIsFirewallPortExceptionInstalled run; the firewall
      // itself is not queried here.
      return m_IsPortFirewallExceptionInstalled;
    }

    // Port forwarding
    public static PortState IsPortForwardingActive(ConnectivityManager connectivityManager, int port)
    {
      // Unlike the other checks, this asks the connectivity manager on every call instead of
      // reading a cached flag.
      return connectivityManager.IsPortForwardingActive(port);
    }

    public static void AddPortForwarding(ConnectivityManager connectivityManager, int toPort)
    {
      connectivityManager.AddPortForwarding(toPort);
    }

    public static void RemovePortForwarding(ConnectivityManager connectivityManager, int port)
    {
      connectivityManager.RemovePortForwarding(port);
    }

    // Port reservation
    public static bool IsPortReservationInstalled()
    {
      return m_IsPortReservationInstalled;
    }

    // Https Cert
    public static bool IsHttpSslCertInstalled()
    {
      return m_IsHttpsCertInstalled;
    }

    #endregion Installation state check

    /// <summary>
    /// Relaunches the current assembly with "adminCmd=&lt;cmd&gt;" plus the parameter and blocks
    /// until it exits. Returns true once the child has run, whatever it reported; its exit code is
    /// not read. Returns false when starting throws, for example when the elevation prompt is
    /// declined. Example: cmd ExcecuteCommunicationSetups with parameter
    /// "Certificate,Install|8443|ip|DirectUpnp|g" gives arguments
    /// "adminCmd=ExcecuteCommunicationSetups Certificate,Install|8443|ip|DirectUpnp|g".
    /// </summary>
    public static bool TryAdministratorCmd(AdminCmdType cmd, string parameter)
    {
      var startInfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location);
      try
      {
        // UAC Dialog for execution.
        if (!SystemUtilities.IsAdministrator())
        {
          // The runas verb is added only when not already elevated, so an admin process starts the
          // child without a prompt.
          startInfo.Verb = "runas";
        }

        startInfo.Arguments = "adminCmd=" + cmd;
        if (!string.IsNullOrEmpty(parameter))
          startInfo.Arguments += " " + parameter;

        Process.Start(startInfo).WaitForExit();
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// True only for a non-empty string that begins with "adminCmd="; null and empty give false.
    /// </summary>
    public static bool IsInternalCmd(string cmdParameter)
    {
      if (string.IsNullOrEmpty(cmdParameter))
        return false;
      if (cmdParameter.StartsWith("adminCmd="))
        return true;

      return false;
    }
    public static string ExtractAdminCmd(string cmdParameter)
    {
      // Replace removes every occurrence of the prefix, not just the leading one;
      // "adminCmd=ExcecuteCommunicationSetups" becomes the bare enum name ExecuteAdministratorCmd
      // expects.
      return cmdParameter.Replace("adminCmd=", "");
    }


    public static bool ExecuteAdministratorCmd(ConnectivityManager connectivityManager, SettingsManager settingsManager, string cmdName, string parameter)
    {
      // Refuses to do anything without admin rights and reports false instead of failing halfway
      // through netsh or firewall calls.
      if (!SystemUtilities.IsAdministrator())
        return false;

      // An unknown name throws ArgumentException here; the default branch below only sees names
      // that parse but have no case.
      AdminCmdType cmd = (AdminCmdType)Enum.Parse(typeof(AdminCmdType), cmdName);
      switch (cmd)
      {
        case AdminCmdType.ExcecuteCommunicationSetups:
          {
            GetSetupCommunicationParameters(parameter, out IEnumerable<CommunicationSetupType> setups, out CommunicationSetupActionType action, out int port,
              out string clientIpAddress, out GatewayOperationMode mode, out string certificateGuid);

            // Key size and validity limits are read from settings in this process because the
            // parameter string carries only setups, action, port, IP, mode and guid.
            int keyStrength = settingsManager.GetSettingValue<int>(ServiceSettings.CertificateCreation.KeySize);
            var isAutoRenewalEnabled = settingsManager.GetSettingValue<bool>(ServiceSettings.CertificateCreation.IsAutoRenewalEnabled);
            int renewalValidityInDays = settingsManager.GetSettingValue<int>(ServiceSettings.CertificateCreation.AutoRenewalValidityInDays);
            // The validity limit is derived by CertificateUtilities from the auto-renewal flag and
            // the renewal window.
            var maxValidInDays = CertificateUtilities.GetMaxValidInDays(isAutoRenewalEnabled, renewalValidityInDays);
            var result = ExcecuteCommunicationSetups(connectivityManager, port, clientIpAddress, mode, certificateGuid, keyStrength, maxValidInDays, setups, action);
            // Only the success flag leaves this method; any ErrorText in the result is not passed
            // on.
            return result.Succeeded;
          }
        default:
          throw new NotSupportedException();
      }
    }





    /// <summary>
    /// Serializes the arguments into the text GetSetupCommunicationParameters reads back. Example:
    /// setups {Certificate, HttpsCertificateBinding}, Install, port 8443, IP "ip", mode DirectUpnp,
    /// guid "g" gives "Certificate|HttpsCertificateBinding,Install|8443|ip|DirectUpnp|g". The IP
    /// and guid must contain no ',' or '|', or the parse shifts fields.
    /// </summary>
    public static string BuildSetupCommunicationParameters(IEnumerable<CommunicationSetupType> setups, CommunicationSetupActionType action, int port, string clientIpAddress,
      GatewayOperationMode mode, string certificateGuid)
    {
      StringBuilder sb = new StringBuilder();
      // The setups list comes first and the comma after it is the only one, so the reader can
      // split on ',' before splitting each half on '|'.
      sb.Append(String.Join("|", setups.Select(a => a.ToString()).ToArray()));
      sb.Append(",");
      sb.Append(action);
      sb.Append("|");
      // Invariant culture keeps the port as plain digits for the invariant parse in the elevated
      // process.
      sb.Append(port.ToString(CultureInfo.InvariantCulture));
      sb.Append("|");
      sb.Append(clientIpAddress);
      sb.Append("|");
      sb.Append(mode);
      sb.Append("|");
      sb.Append(certificateGuid);

      return sb.ToString();
    }

    /// <summary>
    /// Makes a GET to baseurl + "/IsAlive" with the process's default Windows credentials. Failure
    /// to connect, a timeout or a non-success status, which GetResponse raises as an exception,
    /// gives FailEndpointNotReachable. A body that cannot be deserialized as a bool gives
    /// ErrorNotAlive, and a body that deserializes gives OkAlive.
    /// </summary>
    public static GatewayReachabilityViaMessagingServiceType GetGatewayReachabilityViaMessagingService(string baseurl, int timeoutInMilliseconds = 10000)
    {
      if (baseurl == null)
        throw new ArgumentNullException(nameof(baseurl));
      // Uri = http://localhost/session/gw/IsAlive
      string url = baseurl + "/IsAlive";
      AppTracer.WriteLine("url = " + url);
      try
      {
        // Create the web request
        HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
        request.Accept = "application/json";
        request.Method = "GET";
        request.Timeout = timeoutInMilliseconds;
        request.UseDefaultCredentials = true;
        using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
        {
          using (Stream responseStream = response.GetResponseStream())
          using (var reader = new StreamReader(responseStream))
          {
            var json = reader.ReadToEnd();
            try
            {
              // The body goes through DataContractSerializer, so it has to be the XML form of a
              // boolean; any other payload lands in ErrorNotAlive.
              var alive = (bool)DeserializeFromXml(json, typeof(bool));
            }
            catch (Exception ex)
            {
              AppTracer.WriteLine(ex);
              return GatewayReachabilityViaMessagingServiceType.ErrorNotAlive;
            }

            return GatewayReachabilityViaMessagingServiceType.OkAlive;
          }
        }
      }
      catch (Exception ex)
      {
        AppTracer.WriteLine(ex);
        return GatewayReachabilityViaMessagingServiceType.FailEndpointNotReachable;
      }
    }

    /// <summary>
    /// The token source cancels after timeoutInMilliseconds; cancellation, like any other exception
    /// from the client, is logged and turns into false.
    /// </summary>
    public static async Task<bool> IsDirectInternetReachableViaOnlineServiceAsync(string domainName, string gatewayName, string password, int timeoutInMilliseconds)
    {
      try
      {
        using (var client = new GatewayServiceClient(SettingsWebServiceContext.Create()))
        using (var cancellationTokenSource = new CancellationTokenSource(timeoutInMilliseconds))
        {
          return await client.IsReachableAsync(domainName, gatewayName, password, null, cancellationTokenSource.Token);
        }
      }
      catch (Exception ex)
      {
        AppTracer.WriteLine(ex);
        return false;
      }
    }

    /// <summary>
    /// Writes the UTF-8 bytes into a memory stream and rewinds it to position 0 before reading;
    /// without the rewind ReadObject would start at the end of the stream.
    /// </summary>
    private static object DeserializeFromXml(string xml, Type toType)
    {
      using (Stream stream = new MemoryStream())
      {
        byte[] data = System.Text.Encoding.UTF8.GetBytes(xml);
        stream.Write(data, 0, data.Length);
        stream.Position = 0;
        var deserializer = new DataContractSerializer(toType);
        return deserializer.ReadObject(stream);
      }
    }

    /// <summary>
    /// Sends a domain-availability query for a fixed test name only to see whether any response
    /// comes back; the content is read but not examined. A non-success status throws in GetResponse
    /// and counts as unreachable.
    /// </summary>
    public static bool IsOnlineServiceApiReachable(int timeoutInMilliseconds = 10000)
    {
      var queryString = System.Web.HttpUtility.ParseQueryString(String.Empty);
      queryString["domainName"] = "TestDomain";
      // The path is appended directly, so DefaultBaseAddress has to end with '/'; the query string
      // yields "domainName=TestDomain".
      var url = WebServiceClientBase.DefaultBaseAddress + "api/Accounts/IsDomainNameAvailable?" + queryString;
      try
      {
        // Create the web request
        var request = WebRequest.Create(url) as HttpWebRequest;
        request.Timeout = timeoutInMilliseconds;
        // Get response  
        using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
        {
          using (Stream responseStream = response.GetResponseStream())
          using (var reader = new StreamReader(responseStream))
          {
            var json = reader.ReadToEnd();

            // If we get a response, the OnlineService is reachable
            return true;
          }
        }
      }
      catch (Exception ex)
      {
        AppTracer.WriteLine(ex);
        // Communication exception? OnlineService is not reachable.
        return false;
      }
    }


    /// <summary>
    /// Reverses BuildSetupCommunicationParameters. For
    /// "Certificate|HttpsCertificateBinding,Install|8443|ip|DirectUpnp|g" the comma split gives the
    /// setups list and "Install|8443|ip|DirectUpnp|g", whose '|' parts 0 to 4 are action, port, IP,
    /// mode and guid. Missing parts throw IndexOutOfRangeException, and unknown names throw
    /// ArgumentException. An empty IP stays an empty string.
    /// </summary>
    private static void GetSetupCommunicationParameters(string parameter, out IEnumerable<CommunicationSetupType> setups, out CommunicationSetupActionType action,
      out int port, out string clientIpAddress, out GatewayOperationMode mode, out string certificateGuid)
    {
      var split = parameter.Split(',');
      setups = split[0].Split('|').Select(a => (CommunicationSetupType)Enum.Parse(typeof(CommunicationSetupType), a)).ToList();
      var split2 = split[1].Split('|');
      action = (CommunicationSetupActionType)Enum.Parse(typeof(CommunicationSetupActionType), split2[0]);
      // NumberStyles.Any also accepts signs, separators and surrounding whitespace, but the writer
      // only produces plain invariant digits.
      port = int.Parse(split2[1], NumberStyles.Any, CultureInfo.InvariantCulture);
      clientIpAddress = split2[2];
      mode = (GatewayOperationMode)Enum.Parse(typeof(GatewayOperationMode), split2[3]);
      certificateGuid = split2[4];
    }

    /// <summary>
    /// Only Install and Uninstall produce a result; any other action type throws before any flag is
    /// refreshed.
    /// </summary>
    public static ExcecuteCommunicationSetupActionResult ExcecuteCommunicationSetups(ConnectivityManager connectivityManager, int port, string clientIpAddress, GatewayOperationMode mode, string certificateGuid,
      int keyStrength, int maxValidInDays, IEnumerable<CommunicationSetupType> setups, CommunicationSetupActionType actionType)
    {
      ExcecuteCommunicationSetupActionResult result = null;

      if (actionType == CommunicationSetupActionType.Uninstall)
      {
        result = Uninstall(connectivityManager, port, mode, certificateGuid, setups);
      }

      if (actionType == CommunicationSetupActionType.Install)
      {
        result = Install(connectivityManager, port, clientIpAddress, mode, certificateGuid, keyStrength, maxValidInDays, setups);
      }

      if (result == null)
        throw new NotSupportedException("Unknown action type");

      // Also runs when Install stopped early with a failure, so the refreshed flags show whatever
      // partial changes remain.
      UpdateStates(certificateGuid, port, setups);

      return result;
    }

    /// <summary>
    /// Works in reverse order of Install: forwarding, firewall rule, SSL binding, reservation, then
    /// certificate. A step runs only when the mode calls for it and the caller listed it.
    /// </summary>
    public static ExcecuteCommunicationSetupActionResult Uninstall(ConnectivityManager connectivityManager, int port, GatewayOperationMode mode, string certificateGuid, IEnumerable<CommunicationSetupType> setups)
    {
      bool result = true;

      // Port Forwarding 
      if (IsCommunicationSetupRequired(mode, setups, CommunicationSetupType.PortForwarding))
      {
        // A UPnP status other than Available does not stop the removal of the forwarding.
        if (!OpenUpnpPorts().Succeeded)
        {
          result = false;
          // continue anyway
        }
        BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.CommunicationSetupUtilities.RemovePortForwarding(connectivityManager, port);

        result = true;
      }

      // Windows Firewall
      if (IsCommunicationSetupRequired(mode, setups, CommunicationSetupType.PortFirewallException))
      {
        // Only the firewall step reports a failure here; unbinding, reservation removal and
        // certificate removal return no status, though the unbinding can throw.
        if (!BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.CommunicationSetupUtilities.RemoveFirewallPortException(port))
          result = false;
      }

      // SSL Certificate
      if (IsCommunicationSetupRequired(mode, setups, CommunicationSetupType.HttpsCertificateBinding))
      {
        BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.CommunicationSetupUtilities.UnbindCertificateFromPort(port);
      }

      // Port Reservation
      if (IsCommunicationSetupRequired(mode, setups, CommunicationSetupType.HttpNamespaceReservation))
      {
        BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.CommunicationSetupUtilities.RemovePortReservation(port);
      }

      // Remove certificate
      if (IsCommunicationSetupRequired(mode, setups, CommunicationSetupType.Certificate))
      {
        // Passing the port makes UninstallCertificate delete the SSL binding again, even when
        // HttpsCertificateBinding was handled above; netsh's exit code for that run is not
        // checked.
        BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.CommunicationSetupUtilities.UninstallCertificate(port, certificateGuid);
      }

      return new ExcecuteCommunicationSetupActionResult { Succeeded = result };
    }

    // Install required services
    private static ExcecuteCommunicationSetupActionResult Install(ConnectivityManager connectivityManager, int port, string clientIpAddress, GatewayOperationMode mode, string certificateGuid,
      int keyStrength, int maxValidInDays, IEnumerable<CommunicationSetupType> setups)
    {
      // Order matters: the certificate must exist before its thumbprint can be bound, and the
      // reservation comes before the binding. A failing reservation, binding or forwarding step
      // returns at once, leaving the earlier steps in place.
      if (IsCommunicationSetupRequired(mode, setups, CommunicationSetupType.Certificate))
      {
        // A null port means no binding is made here; that happens in the HttpsCertificateBinding
        // step. The bool from certificate creation is not checked, and a failure shows up later as
        // a null thumbprint.
        BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.CommunicationSetupUtilities.InstallCertificate(null, certificateGuid, keyStrength, maxValidInDays);
        // Refreshes the cache right after creation so the certificate checks see the new pair.
        UpdateCertificates(certificateGuid);
      }

      // Port Reservation
      if (IsCommunicationSetupRequired(mode, setups, CommunicationSetupType.HttpNamespaceReservation))
      {
        if (!CreatePortReservation(port))
        {
          AppTracer.WriteLine("CreatePortReservation failed");
          return new ExcecuteCommunicationSetupActionResult { Succeeded = false };
        }
      }

      // SSL Certificate
      if (IsCommunicationSetupRequired(mode, setups, CommunicationSetupType.HttpsCertificateBinding))
      {
        // Loads the client certificate from the store again instead of using the cached info.
        var thumbprint = GetClientCertificateThumbprint(certificateGuid);
        if (thumbprint == null)
        {
          AppTracer.WriteLine("GetCertificate returned null");
          return new ExcecuteCommunicationSetupActionResult { ErrorText = "Certificate not found", Succeeded = false };
        }

        // BindCertificateToPort deletes any existing binding on the port before adding this one.
        if (!BindCertificateToPort(thumbprint, port))
        {
          AppTracer.WriteLine("BindCertificateToPort failed");
          return new ExcecuteCommunicationSetupActionResult { ErrorText = "Can't bind to certificate", Succeeded = false };
        }
      }

      // Windows Firewall
      if (IsCommunicationSetupRequired(mode, setups, CommunicationSetupType.PortFirewallException))
      {
        // The firewall result is ignored, so this step never makes the install fail.
        AddFirewallPortException(port);
      }

      // Port Forwarding
      if (IsCommunicationSetupRequired(mode, setups, CommunicationSetupType.PortForwarding))
      {
        // UPnP has to be Available before forwarding is added; the failure result is returned as
        // is, with the status in its ErrorText.
        var uPnpResult = OpenUpnpPorts();
        if (!uPnpResult.Succeeded)
        {
          AppTracer.WriteLine("Port forwarding failed: " + uPnpResult.ErrorText);
          return uPnpResult;
        }

        // The client IP is only checked for presence here; AddPortForwarding receives just the
        // port.
        if (string.IsNullOrEmpty(clientIpAddress))
        {
          AppTracer.WriteLine("clientIpAddress failed: " + uPnpResult.ErrorText);
          return new ExcecuteCommunicationSetupActionResult { ErrorText = "Client IP address not found.", Succeeded = false };
        }
        BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.CommunicationSetupUtilities.AddPortForwarding(connectivityManager, port);
      }

      return new ExcecuteCommunicationSetupActionResult { Succeeded = true };
    }

    /// <summary>
    /// True only when the mode lists the setup and the caller requested it. Example: mode Relay
    /// with setups {Certificate} gives false, because Relay's list is empty.
    /// </summary>
    private static bool IsCommunicationSetupRequired(GatewayOperationMode mode,
      IEnumerable<CommunicationSetupType> setups, CommunicationSetupType checkSetup)
    {
      var edgeComputer = IsCommunicationSetupRequired(mode, checkSetup);
      var contains = setups.Contains(checkSetup);
      return edgeComputer && contains;
    }

    /// <summary>
    /// Reads the UPnP firewall status once per process and keeps it in m_UpnpStatus. If the status
    /// is not Available, it tries to set it to Available and reads it again. An exception stores
    /// None, and later calls return the stored value without retrying.
    /// </summary>
    public static ManagedUPnP.WindowsFirewall.Status GetUpnpStatus()
    {
      if (!m_UpnpStatus.HasValue)
      {
        try
        {
          m_UpnpStatus = ManagedUPnP.WindowsFirewall.UPnPPortsOpen;
          if (m_UpnpStatus.Value != ManagedUPnP.WindowsFirewall.Status.Available)
          {
            ManagedUPnP.WindowsFirewall.UPnPPortsOpen = ManagedUPnP.WindowsFirewall.Status.Available;
            m_UpnpStatus = ManagedUPnP.WindowsFirewall.UPnPPortsOpen;
          }
        }
        catch (Exception ex)
        {
          AppTracer.WriteLine(ex);
          m_UpnpStatus = ManagedUPnP.WindowsFirewall.Status.None;
        }
      }

      return m_UpnpStatus.Value;
    }

    /// <summary>
    /// Null means the status has not been read yet; GetUpnpStatus fills it on first use.
    /// </summary>
    private static ManagedUPnP.WindowsFirewall.Status? m_UpnpStatus = null;

    /// <summary>
    /// Opens no specific port; it only reports whether the cached status is Available, otherwise an
    /// error such as "Can't open uPnP ports (None)".
    /// </summary>
    public static ExcecuteCommunicationSetupActionResult OpenUpnpPorts()
    {
      if (BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.CommunicationSetupUtilities.GetUpnpStatus() == ManagedUPnP.WindowsFirewall.Status.Available)
        return new ExcecuteCommunicationSetupActionResult { Succeeded = true };
      else
        return new ExcecuteCommunicationSetupActionResult { ErrorText = "Can't open uPnP ports (" + m_UpnpStatus.Value.ToString() + ")", Succeeded = false };
    }

    /// <summary>
    /// Creates the certificates and adds them to the store. A null result or an exception gives
    /// false. The binding is reset only when both a guid and a port are given; Install passes a
    /// null port, so it skips this part.
    /// </summary>
    private static bool CreateCertificatesAndResetHttpBinding(int? bindToPort, string certificateGuid, int keyStrength, int maxValidInDays)
    {
      CreateCertificatesResult createResult;
      try
      {
        createResult = CertificateCreator.CreateAndAddCertificatesForHttps(certificateGuid, keyStrength, maxValidInDays);
        if (createResult == null)
          return false;
      }
      catch (Exception ex)
      {
        AppTracer.WriteLine(ex);
        return false;
      }

      // It is possible that a new certificate is added, but not bound to a port.
      if ((!string.IsNullOrEmpty(certificateGuid)) && (bindToPort != null))
      {
        // Necessary for deterministic result.
        UnbindCertificateFromPort(bindToPort.Value);
        // Binds the thumbprint of the client certificate just created, not one looked up from the
        // store.
        if (!BindCertificateToPort(createResult.ClientCertificateInfo.Thumbprint, bindToPort.Value))
          return false;
      }

      return true;
    }

    public static bool RemovePortReservation(int portNumber)
    {
      try
      {
        var process = new Process
        {
          StartInfo =
          {
            UseShellExecute = false,
            WindowStyle = ProcessWindowStyle.Hidden,
            FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), "netsh.exe"),
            Arguments = $"http delete urlacl url=https://+:{portNumber}/",
          }
        };
        process.Start();
        process.WaitForExit();
      }
      catch (Exception ex)
      {
        return false;
      }
      return true;
    }

    public static bool CreatePortReservation(int portNumber)
    {
      try
      {
        // The SID from GetEveryOne is translated into an account name because netsh's user=
        // argument is given a name.
        var user = GetEveryOne().Translate(typeof(NTAccount)).ToString();
        var process = new Process
        {
          StartInfo =
          {
            UseShellExecute = false,
            WindowStyle = ProcessWindowStyle.Hidden,
            FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), "netsh.exe"),
            Arguments = $"http add urlacl url=https://+:{portNumber}/  user={user}"

          }
        };
        process.Start();
        process.WaitForExit();

        // A non-zero netsh exit code reports failure, and Install then stops before binding the
        // certificate.
        return (process.ExitCode == 0);
      }
      catch (Exception ex)
      {
        return false;
      }
    }

    // IMPORTANT NOTE: http.sys does not interpret an existent binding for another port in a deterministic way.
    // In this implementation, each time a binding is created we want to refer to one specific certificate.
    // To ensure this, we unbind any existing binding on the port first.
    // http://blogs.msdn.com/b/webtopics/archive/2015/09/22/configuring-ssl-with-http-sys-http-and-https-bindings-for-the-same-port-number-are-not-allowed.aspx
    public static void UnbindCertificateFromPort(int portNumber)
    {
      try
      {
        var process = new Process
        {
          StartInfo =
        {
          UseShellExecute = false,
          WindowStyle = ProcessWindowStyle.Hidden,
          FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), "netsh.exe"),
          Arguments = "http delete sslcert ipport=0.0.0.0:" + portNumber.ToString(),
        }
        };
        process.Start();
        process.WaitForExit();
      }
      catch (Exception ex)
      {
        AppTracer.WriteLine(ex);
        throw;
      }
    }

    /// <summary>
    /// Unbinds first, outside the try, so a failure to start netsh there propagates instead of
    /// returning false. The thumbprint must then be non-empty and all hex digits before it is
    /// placed on the netsh command line. The appid is the constant that
    /// UpdateIsHttpSslCertInstalled later matches.
    /// </summary>
    public static bool BindCertificateToPort(string certificateThumbprint, int portNumber)
    {
      UnbindCertificateFromPort(portNumber);

      try
      {
        if (string.IsNullOrEmpty(certificateThumbprint) || !certificateThumbprint.All(Uri.IsHexDigit))
          return false;

        var process = new Process
        {
          StartInfo =
        {
          UseShellExecute = false,
          WindowStyle = ProcessWindowStyle.Hidden,
          FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), "netsh.exe"),
          Arguments = $"http add sslcert ipport=0.0.0.0:{portNumber} certhash={certificateThumbprint} appid={m_HttpBindingAppGuid}"
        }
        };
        process.Start();
        process.WaitForExit();

        // Exit code 0 is the only success; http.sys refuses a second binding on the same ipport,
        // which is why the unbind runs first.
        return (process.ExitCode == 0);
      }
      catch (Exception ex)
      {
        AppTracer.WriteLine(ex);
        return false;
      }
    }

    /// <summary>
    /// Reloads only when the guid differs from the cached one. A repeated call with the same guid
    /// returns the cached flag without touching the store, so changes made elsewhere appear only
    /// after UpdateCertificates.
    /// </summary>
    public static bool AreCertificatesIntalled(string certificateGuid)
    {
      // automatically updated value is m_AreCertificatesInstalled
      if (certificateGuid != m_CachedCertificateGuid)
        UpdateCertificates(certificateGuid);

      return m_AreCertificatesInstalled;
    }

    public static bool AreCertificatesValid(string certificateGuid)
    {
      // automatically updated value is m_AreCertificatesValid
      if (certificateGuid != m_CachedCertificateGuid)
        UpdateCertificates(certificateGuid);

      return m_AreCertificatesValid;
    }

    /// <summary>
    /// Creates one inbound TCP (protocol 6) allow rule for this single port on all interface types,
    /// under the class's rule name and group. Returns true when Rules.Add did not throw.
    /// </summary>
    public static bool AddFirewallPortException(int port)
    {
      try
      {
        var fwPolicy2 = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2")) as NetFwTypeLib.INetFwPolicy2;
        var rule = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule")) as NetFwTypeLib.INetFwRule;
        rule.Action = NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
        rule.Description = "Open port for incoming calls";
        rule.Direction = NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
        rule.Enabled = true;
        rule.InterfaceTypes = "All";
        rule.Name = m_FirewallPortRuleName;
        rule.Protocol = 6;                    // TCP
        // Stored as an invariant-culture string because UpdateIsFirewallPortExceptionInstalled and
        // RemoveFirewallPortException compare LocalPorts by exact string equality.
        rule.LocalPorts = port.ToString(CultureInfo.InvariantCulture);
        rule.Grouping = "Unified-E";
        fwPolicy2.Rules.Add(rule);

        return true;
      }
      catch (Exception ex)
      {
        AppTracer.WriteLine(ex);
        return false;
      }
    }

    /// <summary>
    /// Removes the class's rule only when an inbound rule with that name has LocalPorts exactly
    /// equal to this port's text; a rule listing several ports or a range does not match.
    /// </summary>
    public static bool RemoveFirewallPortException(int port)
    {
      try
      {
        var fwPolicy2 = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2")) as NetFwTypeLib.INetFwPolicy2;
        foreach (NetFwTypeLib.INetFwRule rule in fwPolicy2.Rules)
        {
          if (rule.Direction == NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN &&
              port.ToString(CultureInfo.InvariantCulture) == rule.LocalPorts &&
              rule.Name == m_FirewallPortRuleName)
          {
            // INetFwRules.Remove takes a rule name, so the call names the rule rather than passing
            // the matched object.
            fwPolicy2.Rules.Remove(m_FirewallPortRuleName);
          }
        }
      }
      catch (Exception ex)
      {
        AppTracer.WriteLine(ex);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Checks the mode alone; the private overload also requires that the caller requested the
    /// setup.
    /// </summary>
    public static bool IsCommunicationSetupRequired(GatewayOperationMode mode, CommunicationSetupType setup)
    {
      return GetCommunicationSetupTypes(mode).Contains(setup);
    }

    /// <summary>
    /// Examples: Relay gives an empty list; DirectUpnp gives all five setups; null passes the Relay
    /// test and the forwarding test, so it also gives all five; any other mode gives the four
    /// without PortForwarding.
    /// </summary>
    public static List<CommunicationSetupType> GetCommunicationSetupTypes(GatewayOperationMode? mode)
    {
      {
        var result = new List<CommunicationSetupType>();
        if (mode != GatewayOperationMode.Relay)
        {
          // Common
          result.Add(CommunicationSetupType.Certificate);

          // Http
          result.Add(CommunicationSetupType.HttpNamespaceReservation);
          result.Add(CommunicationSetupType.HttpsCertificateBinding);
          result.Add(CommunicationSetupType.PortFirewallException);
        }
        if (mode == null || mode == GatewayOperationMode.DirectUpnp)
          result.Add(CommunicationSetupType.PortForwarding);

        return result;
      }
    }


    #region private tools

    private static SecurityIdentifier GetEveryOne()
    {
      // http://msdn.microsoft.com/en-us/library/windows/desktop/aa379649.aspx
      return new SecurityIdentifier("S-1-1-0");
    }

    /// <summary>
    /// Uses the same match rule as RemoveFirewallPortException: inbound, exact port text and the
    /// class's rule name. Any COM failure is logged and stored as false. The policy object is
    /// released in finally whether or not the scan succeeded.
    /// </summary>
    public static void UpdateIsFirewallPortExceptionInstalled(int port)
    {
      var result = false;
      NetFwTypeLib.INetFwPolicy2 fwPolicy2 = null;
      try
      {
        fwPolicy2 = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2")) as NetFwTypeLib.INetFwPolicy2;
        foreach (NetFwTypeLib.INetFwRule rule in fwPolicy2.Rules)
        {
          if (rule.Direction == NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN &&
              port.ToString(CultureInfo.InvariantCulture) == rule.LocalPorts &&
              rule.Name == m_FirewallPortRuleName)
          {
            result = true;
          }
        }
      }
      catch (Exception ex)
      {
        AppTracer.WriteLine(ex);
        result = false;
      }
      finally
      {
        if (fwPolicy2 != null)
          Marshal.ReleaseComObject(fwPolicy2);
      }


      m_IsPortFirewallExceptionInstalled = result;
    }

    /// <summary>
    /// Tests whether a certain IP-Port has been reserved.
    /// </summary>
    private static void UpdateIsPortInstalled(int port)
    {
      var result = false;

      HttpApi httpApi = new HttpApi();
      try
      {
        Dictionary<string, BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.HttpNamespaceManager.AccessControl.SecurityDescriptor> urlsAndSDs = httpApi.QueryHttpNamespaceAcls();
        var searchString = "+:" + port.ToString(CultureInfo.InvariantCulture);
        foreach (var urlAndSd in urlsAndSDs)
        {
          if (!string.IsNullOrEmpty(urlAndSd.Key))
          {
            if (urlAndSd.Key.Contains(searchString))
            {
              result = true;
              break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        AppTracer.WriteLine(ex);
      }
      finally
      {
        // Dispose runs in finally, so the HttpApi object is released even when the query throws.
        httpApi.Dispose();
      }

      m_IsPortReservationInstalled = result;
    }

    /// <summary>Queries the ssl certificates and tests whether one is bound to the given port.</summary>
    private static void UpdateIsHttpSslCertInstalled(int port)
    {
      // https://referencesource.microsoft.com/#System.ServiceModel/System/ServiceModel/ChannelFactory.cs
      // https://referencesource.microsoft.com/#System.ServiceModel/System/ServiceModel/TransportListnerRegManager.cs

      var result = false;
      // There is no try here, so an exception from the SSL query propagates to UpdateStates and
      // leaves the previous flag in place.
      var sslCerts = HttpApiSslCert.QuerySslCertificateInfo();
      var appId = new Guid(m_HttpBindingAppGuid);
      foreach (var sslCert in sslCerts)
      {
        // Only bindings with this class's app id count; a binding on the same port made with
        // another app id does not set the flag.
        if ((appId == sslCert.AppId) && (sslCert.IpPort != null) && (sslCert.IpPort.Port == port))
        {
          result = true;
          break;
        }
      }

      m_IsHttpsCertInstalled = result;
    }

    /// <summary>
    /// It takes lots of time to get the certificate. So this avoidable method is called by caller to get updated certificate presence and values.
    /// </summary>
    public static void UpdateCertificates(string certificateGuid)
    {
      // Computing the flags inside the same lock keeps them consistent with the cache fields
      // another thread may be reading.
      lock (m_CertificateCacheLock)
      {
        // Read again even for the cached guid, so an install or removal since the last call shows.
        RefreshCertificateCache(certificateGuid);

        var areInstalled = ((m_CachedClientCertificateInfo != null) && (m_CachedRootCertificateInfo != null));
        m_AreCertificatesInstalled = areInstalled;

        m_AreCertificatesValid = false;
        if ((m_CachedClientCertificateInfo != null) && (m_CachedRootCertificateInfo != null))
        {
          // Compared in UTC. Example: a client certificate valid until tomorrow and a root
          // certificate that expired yesterday give installed true and valid false.
          var now = DateTime.UtcNow;
          var valid = (m_CachedClientCertificateInfo.ValidToUtc > now) && (m_CachedRootCertificateInfo.ValidToUtc > now);
          m_AreCertificatesValid = valid;
        }
      }
    }

    /// <summary>
    /// Returns null when no client certificate is found. The certificate loaded here is disposed
    /// once its thumbprint string has been read.
    /// </summary>
    private static string GetClientCertificateThumbprint(string certificateGuid)
    {
      // CPU intensiv
      var certInfo = CertificateUtilities.GetX509Certificate2(certificateGuid, CertificateType.ClientCertificate);
      var thumbprint = certInfo?.Thumbprint;


      try
      {
        certInfo?.Dispose();
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
        throw;
      }

      return thumbprint;
    }

    private static void RefreshCertificateCache(string certificateGuid)
    {
      // Each lookup yields null on absence or error, so after a failed read both flags computed by
      // UpdateCertificates become false.
      lock (m_CertificateCacheLock)
      {
        // CPU intensiv
        m_CachedClientCertificateInfo = GetCertificateInfo(certificateGuid, CertificateType.ClientCertificate);
        m_CachedRootCertificateInfo = GetCertificateInfo(certificateGuid, CertificateType.RootCertificate);
        // The guid is stored even when both lookups returned null, so the Are... checks won't
        // reload for this guid until UpdateCertificates runs.
        m_CachedCertificateGuid = certificateGuid;
      }
    }

    /// <summary>
    /// Exceptions from loading or reading the certificate are logged and turned into null, the same
    /// result as a certificate that is absent.
    /// </summary>
    private static CertificateInfo GetCertificateInfo(string certificateGuid, CertificateType certificateType)
    {
      try
      {
        // CPU intensiv
        X509Certificate2 cert = CertificateUtilities.GetX509Certificate2(certificateGuid, certificateType);
        if (cert != null)
        {
          return CertificateUtilities.GetCertificateInfo(cert);
        }
      }
      catch (Exception ex)
      {
        AppTracer.WriteLine(ex);
      }

      return null;
    }


    private static bool InstallCertificate(int? bindToPort, string certificateGuid, int keyStrength, int maxValidInDays)
    {
      return CreateCertificatesAndResetHttpBinding(bindToPort, certificateGuid, keyStrength, maxValidInDays);
    }

    /// <summary>
    /// A null port skips the unbinding, and a null or empty guid skips removal from the store; both
    /// may be given in one call.
    /// </summary>
    public static void UninstallCertificate(int? unbindFromPort, string oldCertificateGuid)
    {
      // BindCertificate
      if (unbindFromPort != null)
        UnbindCertificateFromPort(unbindFromPort.Value);

      // CreateCertificate
      if (!string.IsNullOrEmpty(oldCertificateGuid))
        CertificateUtilities.RemoveFromStore(oldCertificateGuid);
    }

    /// <summary>
    /// This scans ports 9000 through 9999. It tries only ports that the connectivity manager
    /// reports as Closed, and keeps the first one on which a listener can start. The
    /// listener is stopped at once, so the port is free again when it is returned.
    /// </summary>
    public static int GetFreeTcpPort(ConnectivityManager connectivityManager, IPAddress address)
    {
      // In GW production: 9000-9500 for Ipv4; 9500-1000 for Ipv6
      for (int i = 9000; i < 10000; i++)
      {
        // Ports are tried from 9000 upward, and the connectivity manager is queried for each port
        // tried.
        if (connectivityManager.IsPortForwardingActive(i) == PortState.Closed)
        {
          try
          {
            var listener = new TcpListener(address, i);
            listener.Start();
            // The listener is bound to port i, so the port read back equals i; it is read from the
            // endpoint after Start succeeds.
            var free = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // A port already in use makes Start throw, and the catch moves on to the next number.
            return free;
          }
          catch (Exception ex)
          {
            // continue
          }
        }
      }

      // Reached only after 9999 when no closed port could be bound.
      throw new NotSupportedException("No free ports found");
    }
    #endregion

  }
}
