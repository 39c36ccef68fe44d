using System;
using System.ComponentModel;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using System.Reflection;
using System.Globalization;

namespace BrideVik.ApplicationServer.UI.ViewModel
{
  /// <summary>
  /// displays the configuration of a suspicious ip address
  /// </summary>
  public class ConfigurationSuspiciousIpAddressModel : INotifyPropertyChanged
  {
    #region Fields
    private ConfigurationSuspiciousIpAddress m_ConfigurationSuspiciousIpAddress;
    #endregion

    #region Properties

    /// <summary>
    /// Gets the suspicious ip address configuration.
    /// </summary>
    public ConfigurationSuspiciousIpAddress ConfigurationSuspiciousIpAddress
    {
      get { return m_ConfigurationSuspiciousIpAddress; }
    }

    #endregion

    #region Construction

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="configurationSuspiciousIpAddress">suspicious ip configuration.</param>
    public ConfigurationSuspiciousIpAddressModel(ConfigurationSuspiciousIpAddress configurationSuspiciousIpAddress)
    {
      if (configurationSuspiciousIpAddress == null)
      {
        throw new ArgumentNullException("configurationSuspiciousIpAddress");
      }

      m_ConfigurationSuspiciousIpAddress = configurationSuspiciousIpAddress;
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Updates the suspicious ip address configuration.
    /// </summary>
    /// <param name="configurationSuspiciousIpAddress">new configuration.</param>
    public void UpdateConfigurationSuspiciousIpAddress(ConfigurationSuspiciousIpAddress configurationSuspiciousIpAddress)
    {
      if (configurationSuspiciousIpAddress == null)
      {
        throw new ArgumentNullException("configurationSuspiciousIpAddress");
      }

      m_ConfigurationSuspiciousIpAddress = configurationSuspiciousIpAddress;
      // Raises PropertyChanged for every public property found by reflection, including
      // ConfigurationSuspiciousIpAddress itself, so properties added later are refreshed without
      // editing this method.
      PropertyInfo[] properties = typeof(ConfigurationSuspiciousIpAddressModel).GetProperties();
      foreach (PropertyInfo property in properties)
      {
        OnPropertyChanged(property.Name);
      }
    }
    #endregion

    #region Binding Properties

    /// <summary>
    /// Gets the ip address.
    /// </summary>
    public string IpAddress
    {
      get { return m_ConfigurationSuspiciousIpAddress.IpAddress; }
    }

    /// <summary>
    /// gets the bad calls count
    /// </summary>
    public string BadCallsCount
    {
      // The default integer format adds no group separators, so 1234 shows as "1234".
      get { return m_ConfigurationSuspiciousIpAddress.BadCallsCount.ToString(CultureInfo.CurrentCulture); }
    }

    /// <summary>
    /// Gets the date time of the last access.
    /// </summary>
    public DateTime LastAccessedOn
    {
      get { return m_ConfigurationSuspiciousIpAddress.LastAccessedOn; }
    }

    /// <summary>
    /// gets the state
    /// </summary>
    public string State
    {
      // Unblocked addresses yield null so the cell stays empty; "BLOCKED" is not passed through
      // the text service.
      get { return m_ConfigurationSuspiciousIpAddress.IsBlocked ? "BLOCKED" : null; }
    }
    #endregion

    #region INotifyPropertyChanged Members
    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
      PropertyChangedEventHandler evt = PropertyChanged;
      if (evt != null)
      {
        evt(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion
  }
}
