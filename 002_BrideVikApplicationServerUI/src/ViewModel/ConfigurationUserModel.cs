using System;
using System.ComponentModel;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using System.Reflection;
using BrideVik.Web.Interfaces;
using System.Linq;

namespace BrideVik.ApplicationServer.UI.ViewModel
{
  /// <summary>
  /// Configuration User View Model.
  /// </summary>
  public class ConfigurationUserModel : INotifyPropertyChanged
  {
    #region Fields
    private ConfigurationUser m_ConfigurationUser;
    /// <summary>
    /// Keeps the enum's default value until UpdateOnlineState is first called.
    /// </summary>
    private DiagnosisEndPointConnectionState m_OnlineConnectionState;
    private IMultiLanguageText m_OnlineToolTipText;
    #endregion

    #region Properties

    /// <summary>
    /// Gets the Configuration User.
    /// </summary>
    public ConfigurationUser ConfigurationUser
    {
      get { return m_ConfigurationUser; }
    }

    #endregion

    #region Construction

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="configurationUser">user configuration.</param>
    public ConfigurationUserModel(ConfigurationUser configurationUser)
    {
      if (configurationUser == null)
      {
        throw new ArgumentNullException("configurationUser");
      }

      m_ConfigurationUser = configurationUser;
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Updates the configuration user.
    /// </summary>
    /// <param name="configurationUser">new configuration.</param>
    public void UpdateConfigurationUser(ConfigurationUser configurationUser)
    {
      if (configurationUser == null)
      {
        throw new ArgumentNullException("configurationUser");
      }

      m_ConfigurationUser = configurationUser;
      // Every public property found by reflection is notified, so new binding properties refresh
      // without extra calls. The online state properties are re-raised as well, although this
      // update does not change them.
      PropertyInfo[] properties = typeof(ConfigurationUserModel).GetProperties();
      foreach (PropertyInfo property in properties)
      {
        OnPropertyChanged(property.Name);
      }
    }

    /// <summary>
    /// Updates the online state.
    /// </summary>
    /// <param name="connectionState">The connection state.</param>
    /// <param name="toolTipText">The toolTip text, contains error text.</param>
    public void UpdateOnlineState(DiagnosisEndPointConnectionState connectionState, IMultiLanguageText toolTipText)
    {
      m_OnlineConnectionState = connectionState;
      m_OnlineToolTipText = toolTipText;
      OnPropertyChanged("OnlineConnectionState");
      OnPropertyChanged("OnlineToolTipText");
    }

    #endregion

    #region Binding Properties

    /// <summary>
    /// Gets the online connection state.
    /// </summary>
    public DiagnosisEndPointConnectionState OnlineConnectionState
    {
      get { return m_OnlineConnectionState; }
    }

    /// <summary>
    /// Gets the ToolTipText.
    /// In case of an error, the reason is displayed.
    /// </summary>
    public IMultiLanguageText OnlineToolTipText
    {
      get { return m_OnlineToolTipText; }
    }

    /// <summary>
    /// Gets the user identifier.
    /// </summary>
    public int UserId
    {
      get { return m_ConfigurationUser.UserId; }
    }

    /// <summary>
    /// Gets the user name.
    /// </summary>
    public string UserName
    {
      get { return m_ConfigurationUser.UserName; }
    }


    public IMultiLanguageText LoginMode
    {
      get
      {
        // The key is built from the enum member name, for example IdentityProvider gives
        // "Application.LoginMode.IdentityProvider". Renaming a member needs a matching text entry.
        return TextService.GetUiText("Application.LoginMode."+m_ConfigurationUser.UserManagementMode.ToString());
      }
    }

    /// <summary>
    /// Gets the device name
    /// </summary>
    public string DeviceName
    {
      get { return m_ConfigurationUser.DeviceName; }
    }

    /// <summary>
    /// gets the device notification type
    /// </summary>
    public string DeviceNotificationType
    {
      get { return m_ConfigurationUser.DeviceNotificationType.ToString(); }
    }

    /// <summary>
    /// gets the language.
    /// </summary>
    public string Language
    {
      get { return m_ConfigurationUser.Language; }
    }

    /// <summary>
    /// gets the control pin.
    /// </summary>
    public string ControlPin
    {
      get { return m_ConfigurationUser.ControlPin; }
    }

    /// <summary>
    /// Gets the date time of the user's last access.
    /// </summary>
    public DateTime? LastAccessedOn
    {
      get { return m_ConfigurationUser.LastAccessedOn; }
    }

    /// <summary>
    /// Gets the date time when the user has been created.
    /// </summary>
    public DateTime CreatedOn
    {
      get { return m_ConfigurationUser.CreatedOn; }
    }

    /// <summary>
    /// Gets the Name of the role the user belongs to.
    /// </summary>
    public string RoleName
    {
      get { return m_ConfigurationUser.RoleName; }
    }

    public IMultiLanguageText RoleNameDisplayText
    {
      get
      {
        // Users managed by an identity provider show no role text at all, not even the not-set
        // text.
        if(m_ConfigurationUser.UserManagementMode == UserManagementMode.IdentityProvider)
        {
          return null; // no role names
        }

        // Null and empty role names both map to the not-set text.
        if(string.IsNullOrEmpty(m_ConfigurationUser.RoleName))
        {
          return TextService.GetUiText("Application.UserRoleNotSet");
        }

        return TextService.UiInstance.GetInvariantText(m_ConfigurationUser.RoleName);
      }
    }

    /// <summary>
    /// Gets the push notification URI.
    /// </summary>
    public string PushNotificationUri
    {
      get { return m_ConfigurationUser.PushNotificationUri; }
    }

    /// <summary>
    /// Gets the push server.
    /// </summary>
    public string PushServerName
    {
      get { return m_ConfigurationUser.PushServerName; }
    }

    /// <summary>
    /// Gets the push notification level.
    /// </summary>
    public IMultiLanguageText PushNotificationLevel
    {
      get
      {
        // Only levels listed in PushNotificationLevelTypeEntry.GetAllEntries resolve; First throws
        // InvalidOperationException for any other level. A new list with fresh texts is built on
        // each read.
        return PushNotificationLevelTypeEntry.GetAllEntries().First(a => a.Value == m_ConfigurationUser.PushNotificationLevel).DisplayName;
      }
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
