namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// Dialog window of the App Manager; the shared dialog window with its border, centring and
    /// Escape handling.
    /// </summary>
    public class AppManagerDialogWindow : ExtendedDialogWindow
    {
    }
}
