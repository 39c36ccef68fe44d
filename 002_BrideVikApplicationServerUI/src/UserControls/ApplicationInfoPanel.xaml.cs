/*
 * Shows the details of one installed application. Reset stores the application guid, fills the
 * text fields and switches between the details panel and the "no application selected" label.
 * Refresh fills the fields again for the stored guid. Both go through UpdateCommon, which looks
 * the guid up in App.ApplicationConfigurationService and leaves the fields untouched when the
 * lookup fails.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using BrideVik.ApplicationServer.Interfaces;


namespace BrideVik.ApplicationServer.UI.UserControls
{
  /// <summary>
  /// Interaction logic for ApplicationInfoPanel.xaml
  /// </summary>
  public partial class ApplicationInfoPanel : UserControl
  {
    #region Fields

    /// <summary>
    /// the application id
    /// </summary>
    private string m_ApplicationGuid;
    #endregion
    #region Construction
    /// <summary>
    /// constructor
    /// </summary>
    public ApplicationInfoPanel()
    {
      InitializeComponent();
    }
    #endregion
    #region Methods
    /// <summary>
    /// resets the panel
    /// </summary>
    /// <param name="applicationGuid">the application guid</param>
    public void Reset(string applicationGuid)
    {
      // UpdateCommon reads this field instead of taking a parameter, so the guid must be stored
      // before the call, and Refresh reuses it.
      m_ApplicationGuid = applicationGuid;
      UpdateCommon();
      if (!string.IsNullOrEmpty(applicationGuid))
      {
        appRootPanel.Visibility = System.Windows.Visibility.Visible;
        noAppSelectedLabel.Visibility = System.Windows.Visibility.Collapsed;
      }
      else
      {
        appRootPanel.Visibility = System.Windows.Visibility.Collapsed;
        noAppSelectedLabel.Visibility = System.Windows.Visibility.Visible;
      }
    }

    /// <summary>
    /// refreshes the panel
    /// </summary>
    public void Refresh()
    {
      UpdateCommon();
    }

    /// <summary>
    /// updates the user interface.
    /// </summary>
    private void UpdateCommon()
    {

      InstalledApplicationInfo info;
      // A failing lookup is treated the same as a missing application, so the panel never throws
      // here.
      try
      {
        info = App.ApplicationConfigurationService.GetApplicationInfo(m_ApplicationGuid);
      }
      catch(Exception)
      {
        info = null;
      }

      if(info==null)
      {
        // The previous texts stay on screen; for an empty guid Reset collapses the details panel
        // anyway.
        return;
      }
        applicationNameTextBlock.Text = info.UniqueApplicationName;
        appIdTextBlock.Text = info.ApplicationInfo.ApplicationId;
        nativeAppNameTextBlock.Text = info.ApplicationInfo.ApplicationName + " V" + info.ApplicationInfo.ApplicationVersion;
        // With a publisher the text reads "<local date>, <publisher>"; without one it is just the
        // date.
        createdByTextBlock.Text = info.ApplicationInfo.CreatedOn.ToLocalTime().ToString(CultureInfo.CurrentCulture) + AppendUserText(info.ApplicationInfo.Publisher);
        // An empty value shows "---" so the row is never blank.
        onlineUpdateUrlTextBlock.Text = string.IsNullOrEmpty(info.ApplicationInfo.OnlineUpdateUrl) ? "---" : info.ApplicationInfo.OnlineUpdateUrl;
        descriptionTextBlock.Text = string.IsNullOrEmpty(info.ApplicationInfo.Description) ? "---" : info.ApplicationInfo.Description;
        updatedOnTextBlock.Text = info.InstalledOn.ToLocalTime().ToString(CultureInfo.CurrentCulture) + AppendUserText(info.InstalledBy);
    }

    /// <summary>
    /// appends a user to the date
    /// </summary>
    /// <param name="user">the user</param>
    /// <returns>the user as text</returns>
    private string AppendUserText(string user)
    {
      if (string.IsNullOrEmpty(user))
      {
        // An empty string keeps the date on its own, with no trailing comma.
        return "";
      }
      return ", " + user;
    }
    #endregion
  }
}
