/*
 * Wraps one check box for app designer access. Initialize sets the box and clears IsDirty, and
 * each later check or uncheck stores the new value, marks the panel dirty and raises Changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BrideVik.ApplicationServer.UI.UserControls
{
  public partial class SecurityPanel
  {
    public event EventHandler Changed;

    public SecurityPanel()
	  {
      InitializeComponent();
	  }

    #region Public Members    

    public bool IsDirty { get; private set; }

    public bool? NewIsAppDesignerAccessGranted { get; private set; }

    public void Initialize(bool isAppDesignerAccessGranted)
    {
      isGrantedCheckBox.IsChecked = isAppDesignerAccessGranted;
      // Setting IsChecked may fire the checked handlers and mark the panel dirty, so IsDirty is
      // reset afterwards.
      IsDirty = false;
    }

    #endregion

    #region Private EventHandlers    

    private void IsGrantedCheckBox_OnChecked(object sender, RoutedEventArgs e)
    {
      RaiseChanged();
    }

    private void IsGrantedCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
    {
      RaiseChanged();
    }

    private void RaiseChanged()
    {
      NewIsAppDesignerAccessGranted = isGrantedCheckBox.IsChecked.Value;
      IsDirty = true;

      if (Changed != null)
        Changed(this, EventArgs.Empty);
    }

    #endregion
  }
}
