/*
 * Colors a status shape for an endpoint connection state. UpdateCurrentStatus asks
 * DiagnosisInfoBrushes for a fill brush and a stroke brush for the given state, which may be null,
 * and passes false to both calls.
 */
using System.Windows.Controls;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.DiagnosisInfo;

namespace BrideVik.ApplicationServer.UI.UserControls
{
  /// <summary>
  /// Interaction logic for ColorStatusDisplay.xaml
  /// </summary>
  public partial class ColorStatusDisplay : UserControl, IOnlineStatusDisplay
  {
    public ColorStatusDisplay()
    {
      InitializeComponent();
    }

    public void UpdateCurrentStatus(DiagnosisEndPointConnectionState? currentStatus)
    {
      CurrentStatusDisplay.Fill = DiagnosisInfoBrushes.GetFillBrush(currentStatus, false);
      CurrentStatusDisplay.Stroke = DiagnosisInfoBrushes.GetStrokeBrush(currentStatus, false);
    }
  }
}
