/*
 * Edits the Windows account a service runs under: either local system or a domain user with a
 * password. Initialize fills the controls from the configured settings and shows the account the
 * service is currently running as, with a warning when the two differ. Edits, and the panel
 * becoming visible, set IsDirty and raise Changed. Apply validates the entered user by resolving
 * its identity and checking administrator rights. Only when every check passes does it store the
 * result in NewServiceAccountSettings for the caller to read.
 */
using System;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using BrideVik.Admin;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.UI.UserControls
{
  /// <summary>
  /// Interaction logic for ServiceAccountSettingsPanel.xaml
  /// </summary>
  public partial class ServiceAccountSettingsPanel : UserControl
  {
    public ServiceAccountSettingsPanel()
    {
      InitializeComponent();
      IsVisibleChanged += ServiceAccountSettingsPanel_IsVisibleChanged;
    }

    public ServiceAccountSettings NewServiceAccountSettings { get; private set; }

    public event EventHandler Changed;

    public bool IsDirty { get; private set; }

    /// <summary>
    /// Becoming visible by itself marks the panel dirty and raises Changed, even before any edit is
    /// made; hiding the panel does nothing.
    /// </summary>
    private void ServiceAccountSettingsPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (IsVisible)
      {
        IsDirty = true;
        if (Changed != null)
        {
          Changed(this, EventArgs.Empty);
        }
      }
    }

    public void Initialize(ServiceAccountSettings currentServiceAccountSettings)
    {
      if (null == currentServiceAccountSettings)
      {
        throw new ArgumentNullException(nameof(currentServiceAccountSettings));
      }

      //update service user info
      string serviceUser = "<unknown>";

      // This stays null if the running account can't be read, and that also skips the mismatch
      // warning below.
      ServiceAccountSettings runningSettings = null;
      try
      {
        // If this call throws, or returns null so that the next line throws, the label keeps
        // showing <unknown>.
        runningSettings = App.CommonConfigurationService.GetRunningServiceAccount();

        if (runningSettings.ServiceAccountType == ServiceAccountType.LocalSystem)
        {
          serviceUser = TextService.GetUiInstanceString("ServiceAccountSettings.LocalSystem");
        }
        else
        {
          serviceUser = WindowsServiceLoginUtilitites.BuildServiceUserName(runningSettings.Domain, runningSettings.UserName, true);
        }
      }
      catch (Exception)
      {
      }

      TextService.UiInstance.GetParametrizedText("ServiceAccountSettings.CurrentUser", serviceUser).BindToProperty(this.currentLoggedInUserTextBlock, TextBlock.TextProperty);

      //update warning label navigating if running service account != configured service account
      if (null != runningSettings)
      {
        // Initialize only ever shows this warning; it never hides it.
        if (WindowsServiceLoginUtilitites.AreAccountsEqual(currentServiceAccountSettings, runningSettings) == false)
        {
          this.userWarningTextBlock.Visibility = Visibility.Visible;
        }
      }

      //update radios
      switch (currentServiceAccountSettings.ServiceAccountType)
      {
        // Account types other than these two leave both radio buttons as they are.
        case ServiceAccountType.LocalSystem:
          defaultRadioButton.IsChecked = true;
          break;
        case ServiceAccountType.UserOfDomain:
          manualRadioButton.IsChecked = true;
          break;
      }

      // Only domain accounts have a user name and password to show; for local system the fields
      // keep their current text.
      if (currentServiceAccountSettings.ServiceAccountType == ServiceAccountType.UserOfDomain)
      {
        //set domain\\user
        string domainUser = WindowsServiceLoginUtilitites.BuildServiceUserName(currentServiceAccountSettings.Domain, currentServiceAccountSettings.UserName, true);
        userNameTextBox.Text = domainUser;

        passwordBox.Password = currentServiceAccountSettings.Password;
      }

      this.UpdatePanelVisibility();
    }

    public bool Apply()
    {
      ServiceAccountType type;
      // Any state other than the default radio being checked, including null, is treated as a
      // domain user.
      if (defaultRadioButton.IsChecked == true)
      {
        type = ServiceAccountType.LocalSystem;
      }
      else
      {
        type = ServiceAccountType.UserOfDomain;
      }

      ServiceAccountSettings newSettings = new ServiceAccountSettings();
      newSettings.ServiceAccountType = type;

      if (newSettings.ServiceAccountType == ServiceAccountType.UserOfDomain)
      {
        // Each failed check shows an error and returns false, which leaves
        // NewServiceAccountSettings unchanged.
        if (string.IsNullOrEmpty(userNameTextBox.Text))
        {
          FeedbackDialog.ShowCriticalErrorMessage(this.GetTitle(), TextService.UiInstance.GetParametrizedText("ServiceAccountSettings.UserNameMissing").Text);
          return false;
        }

        string domain;
        string user;
        // The typed text is split into domain and user, then the login is resolved with the
        // password. An empty result means the credentials did not resolve.
        WindowsServiceLoginUtilitites.GetUserNameParts(userNameTextBox.Text, out domain, out user);

        user = WindowsServiceLoginUtilitites.GetUserIdentityName(domain, user, passwordBox.Password);
        if (string.IsNullOrEmpty(user))
        {
          FeedbackDialog.ShowCriticalErrorMessage(this.GetTitle(), TextService.UiInstance.GetParametrizedText("ServiceAccountSettings.InvalidLogin").Text);
          userNameTextBox.Focus();
          return false;
        }

        string identityDomain;
        // The name part of the resolved identity replaces the typed user name, while the domain
        // keeps the value split from the typed text.
        WindowsServiceLoginUtilitites.GetUserNameParts(user, out identityDomain, out user);

        // Only an explicit false stops Apply; a null result lets it continue.
        bool? admin = AdminUtilities.IsAdministrator(user, domain, passwordBox.Password);
        if (false == admin)
        {
          FeedbackDialog.ShowCriticalErrorMessage(this.GetTitle(), TextService.UiInstance.GetParametrizedText("ServiceAccountSettings.ServiceUserMustBeLocalAdministrator").Text);
          userNameTextBox.Focus();
          return false;
        }


        newSettings.UserName = user;
        newSettings.Password = passwordBox.Password;
        newSettings.Domain = domain;
      }

      this.NewServiceAccountSettings = newSettings;

      return true;
    }

    private void OnChanged()
    {
      // Events raised before the control is loaded, such as text set by Initialize ahead of
      // loading, do not mark the panel dirty.
      if (this.IsLoaded == false) return;

      IsDirty = true;
      if (Changed != null)
      {
        Changed(this, EventArgs.Empty);
      }
    }

    private void TextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
      OnChanged();
    }

    private void DefaultRadioButton_OnChecked(object sender, RoutedEventArgs e)
    {
      UpdatePanelVisibility();
      OnChanged();
    }

    private void ManualRadioButton_OnChecked(object sender, RoutedEventArgs e)
    {
      UpdatePanelVisibility();
      OnChanged();
    }

    private void UpdatePanelVisibility()
    {
      // Checked events can fire while the XAML is still loading. This guard keeps them away from
      // manualPanel until initialization has finished.
      if (false == this.IsInitialized)
      {
        return;
      }

      // The credential fields are enabled only while the manual radio button is checked.
      manualPanel.IsEnabled = manualRadioButton.IsChecked.HasValue && manualRadioButton.IsChecked.Value;
    }

    public ServiceAccountSettings GetRunningUserInterfaceAccount()
    {
      // This reads the Windows identity of the process running this UI, not the service's account.
      // It returns that identity as a domain account with no password.
      WindowsIdentity identity = WindowsIdentity.GetCurrent();
      ServiceAccountSettings ret = new ServiceAccountSettings();
      ret.ServiceAccountType = ServiceAccountType.UserOfDomain;

      string domain, user;
      WindowsServiceLoginUtilitites.GetUserNameParts(identity.Name, out domain, out user);

      ret.UserName = user;
      ret.Domain = domain;

      identity.Dispose();
      return ret;
    }

    private string GetTitle()
    {
      return TextService.UiInstance.GetUiString("ServiceAccountSettings.ServiceLogin");
    }

    private void PasswordBox_OnPasswordChanged(object sender, EventArgs e)
    {
      OnChanged();
    }
  }
}
