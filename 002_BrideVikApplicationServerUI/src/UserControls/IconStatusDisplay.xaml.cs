/*
 * Shows a warning icon only while the endpoint is in the ConnectionError state. The constructor
 * loads the icon and starts the control collapsed. UpdateCurrentStatus collapses it again for null
 * or for any other state.
 */
using System.Windows;
using System.Windows.Controls;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.UI.UserControls
{
  /// <summary>
  /// Interaction logic for IconStatusDisplay.xaml
  /// </summary>
  public partial class IconStatusDisplay : UserControl, IOnlineStatusDisplay
  {
    public IconStatusDisplay()
    {
      InitializeComponent();
      this.Visibility = Visibility.Collapsed;
      IconImage.Source = SharedControlUtilities.GetImageFromResource("_SectionInfoIcons\\WarningHint.png");
    }

    public void UpdateCurrentStatus(DiagnosisEndPointConnectionState? currentStatus)
    {
      Visibility visibilty = currentStatus == DiagnosisEndPointConnectionState.ConnectionError ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
      // Visibility is assigned only when it actually changes, so the dependency property isn't
      // re-set on every status update.
      if(this.Visibility != visibilty)
        this.Visibility = visibilty;
    }
  }
}
