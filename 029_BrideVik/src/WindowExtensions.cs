/*
 * Extension methods that change a WPF window through its Win32 handle. One clears the minimize and
 * maximize style bits. The other loads the icon associated with the running executable and sends
 * it to the window as both the big and the small icon. That work is queued at ApplicationIdle
 * dispatcher priority, and if IsInitialized is still false it is first postponed until
 * SourceInitialized fires.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace BrideVik;

public static class WindowExtensions
{
    /// <summary>
    /// Keeps the last extracted icon referenced after its handle is sent with WM_SETICON; each call
    /// replaces it.
    /// </summary>
    private static System.Drawing.Icon? m_TaskbarIcon;

    const int WM_SETICON = 0x0080;
    const int ICON_SMALL = 0;
    const int ICON_BIG = 1;

    const int GWL_STYLE = -16;
    const int WS_MAXIMIZEBOX = 0x00010000;
    const int WS_MINIMIZEBOX = 0x00020000;

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern nint SendMessage(nint hWnd, int msg, nint wParam, nint lParam);

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(nint hwnd, int index);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(nint hwnd, int index, int value);

    public static void HideMinimizeAndMaximizeButtons(this Window window)
    {
        nint hwnd = new WindowInteropHelper(window).Handle;
        var value = GetWindowLong(hwnd, GWL_STYLE);
        // AND-NOT clears only the two button bits and keeps every other style bit as it was read.
        SetWindowLong(hwnd, GWL_STYLE, value & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
    }

    public static void ApplyTaskbarIconFromExeIcon(this Window window)
    {
        if (window.IsInitialized)
        {
            window.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, () =>
            {
                ApplyTaskbarIconFromExeIconDirect(window);
            });
        }
        else
        {
            window.SourceInitialized += (_, _) =>
            {
                window.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, () =>
                {
                    ApplyTaskbarIconFromExeIconDirect(window);
                });
            };
        }
    }

    private static void ApplyTaskbarIconFromExeIconDirect(Window window)
    {
        nint hwnd = new WindowInteropHelper(window).Handle;

        // The icon comes from the executable file of the current process's main module, not from a
        // WPF resource.
        m_TaskbarIcon = System.Drawing.Icon.ExtractAssociatedIcon(Process.GetCurrentProcess().MainModule!.FileName!);
        if (m_TaskbarIcon != null)
        {
            // The same handle is sent for both sizes, so the taskbar and the title bar show one
            // icon.
            SendMessage(hwnd, WM_SETICON, (IntPtr)ICON_BIG, m_TaskbarIcon.Handle);
            SendMessage(hwnd, WM_SETICON, (IntPtr)ICON_SMALL, m_TaskbarIcon.Handle);
        }
    }
}
