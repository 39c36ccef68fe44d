/*
 * Wraps an InstalledApplicationInfo for the application selector. Text shows the unique
 * application name, passed through as invariant text. When the info is null it shows the "not
 * selected" text instead, so a null info is accepted.
 */
using BrideVik.ApplicationServer.Interfaces;
namespace BrideVik.ApplicationServer.UI.ViewModel
{
  /// <summary>
  /// This class is used to show item names in the AppSelectorPanel
  /// </summary>
  public sealed class InstalledApplicationInfoViewModel
  {
    public InstalledApplicationInfoViewModel(InstalledApplicationInfo info)
    {
      InstalledApplicationInfo = info;
    }
    public InstalledApplicationInfo InstalledApplicationInfo
    {
      get;
      private set;
    }
    public IMultiLanguageText Text
    {
      get
      {
        if (InstalledApplicationInfo != null)
        {
          return TextService.UiInstance.GetInvariantText(InstalledApplicationInfo.UniqueApplicationName);
        }
        else
        {
          return TextService.UiInstance.GetText("DiagnosisPanel.NotSelected");
        }
      }
    }
  }
}
