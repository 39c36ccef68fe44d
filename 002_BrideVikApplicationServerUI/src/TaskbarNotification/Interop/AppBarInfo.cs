/*
 * Reads the Windows taskbar's screen edge and the desktop work area through Win32 calls.
 * GetSystemTaskBarPosition must run first, because it fills the stored APPBARDATA that Edge reads.
 * WorkArea does not use that struct and queries the system anew on each get.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace BrideVik.ApplicationServer.UI.TaskbarNotification.Interop
{
    /// <summary>
    /// Position of the Windows taskbar, asked from the shell with SHAppBarMessage.
    /// </summary>
    public class AppBarInfo
    {
        private const int ABM_GETTASKBARPOS = 0x00000005;
        private const int SPI_GETWORKAREA = 0x0030;

        private APPBARDATA m_Data;

        public enum ScreenEdge
        {
            Undefined = -1,
            Left = 0,
            Top = 1,
            Right = 2,
            Bottom = 3
        }

        /// <summary>
        /// Until GetSystemTaskBarPosition has run, m_Data is a default struct, so uEdge is 0 and
        /// Edge reads as Left rather than Undefined.
        /// </summary>
        public ScreenEdge Edge => (ScreenEdge)m_Data.uEdge;

        public Rectangle WorkArea
        {
            get
            {
                var rc = new RECT();
                if (!SystemParametersInfo(SPI_GETWORKAREA, 0, ref rc, 0))
                {
                    return Rectangle.Empty;
                }

                // RECT holds edges, while Rectangle wants a size. For example, left 0, top 0,
                // right 1920, bottom 1040 gives a 1920 by 1040 rectangle at the origin.
                return new Rectangle(rc.left, rc.top, rc.right - rc.left, rc.bottom - rc.top);
            }
        }

        public void GetSystemTaskBarPosition()
        {
            // cbSize tells the shell which struct size it was given. uEdge is preset to Bottom so
            // that this value stays when either call throws.
            m_Data = new APPBARDATA { cbSize = Marshal.SizeOf(typeof(APPBARDATA)), uEdge = (int)ScreenEdge.Bottom };
            try
            {
                m_Data.hWnd = FindWindow("Shell_TrayWnd", null);
                SHAppBarMessage(ABM_GETTASKBARPOS, ref m_Data);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // No Windows shell: the taskbar is taken to be at the bottom.
            }
        }

        /// <summary>
        /// Sequential layout keeps the field order, so the struct marshals to the native layout the
        /// shell call expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public int uCallbackMessage;
            public int uEdge;
            public RECT rc;
            public IntPtr lParam;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [DllImport("shell32.dll")]
        private static extern IntPtr SHAppBarMessage(int dwMessage, ref APPBARDATA pData);

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool SystemParametersInfo(int uiAction, int uiParam, ref RECT pvParam, int fWinIni);
    }
}
