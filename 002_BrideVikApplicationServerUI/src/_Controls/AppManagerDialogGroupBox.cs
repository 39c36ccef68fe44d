namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// Group box inside an App Manager dialog.
    /// </summary>
    public class AppManagerDialogGroupBox : ExtendedDialogGroupBox
    {
    }
}
