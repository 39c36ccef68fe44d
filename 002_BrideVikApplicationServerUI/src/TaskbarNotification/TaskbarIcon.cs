namespace BrideVik.ApplicationServer.UI.TaskbarNotification
{
    /// <summary>
    /// The tray icon of the App Manager; H.NotifyIcon.Wpf (the maintained fork of Hardcodet's
    /// NotifyIcon) does the work.
    /// </summary>
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
    }
}
