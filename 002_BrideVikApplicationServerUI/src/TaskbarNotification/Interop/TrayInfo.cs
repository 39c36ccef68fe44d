/*
 * Picks a corner of the desktop work area according to the screen edge the taskbar sits on. A left
 * taskbar gives the bottom-left corner, shifted two pixels right. A top taskbar gives the
 * top-right corner, and a bottom or right taskbar gives the bottom-right corner. Any other edge
 * value leaves (0, 0).
 */
using System.Drawing;

namespace BrideVik.ApplicationServer.UI.TaskbarNotification.Interop
{
    public static class TrayInfo
    {
        public static Point GetTrayLocation()
        {
            AppBarInfo appBarInfo = new AppBarInfo();
            // Called before WorkArea and Edge are read below.
            appBarInfo.GetSystemTaskBarPosition();

            Rectangle workingArea = appBarInfo.WorkArea;

            int x = 0;
            int y = 0;

            if (appBarInfo.Edge == AppBarInfo.ScreenEdge.Left)
            {
                x = workingArea.Left + 2;
                y = workingArea.Bottom;
            }

            if (appBarInfo.Edge == AppBarInfo.ScreenEdge.Bottom)
            {
                x = workingArea.Right;
                y = workingArea.Bottom;
            }

            if (appBarInfo.Edge == AppBarInfo.ScreenEdge.Top)
            {
                x = workingArea.Right;
                y = workingArea.Top;
            }

            if (appBarInfo.Edge == AppBarInfo.ScreenEdge.Right)
            {
                x = workingArea.Right;
                y = workingArea.Bottom;
            }

            return new Point { X = x, Y = y };
        }
    }
}
