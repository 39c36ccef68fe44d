/*
 * Wraps screens from the WpfScreenHelper library to list them, pick one by its primary flag, pull
 * a window back onto a working area and stretch a borderless window over one screen's bounds. Each
 * wrapper stores its Screen and its position in Screen.AllScreens at creation. Full-screen
 * placement runs at once when the window already has a handle, otherwise once SourceInitialized
 * fires. It converts the screen's device pixels to WPF units through the window's
 * CompositionTarget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using WpfScreenHelper;
using Point = System.Windows.Point;

namespace BrideVik;

/// <summary>
/// This class uses the WpfScreenHelper library.
/// </summary>
public class WpfScreen
{
    private readonly Screen m_Screen;

    /// <summary>
    /// Returns all monitors.
    /// </summary>
    public static IEnumerable<WpfScreen> AllScreens()
    {
        return Screen.AllScreens.Select(a => new WpfScreen(a)).ToList();
    }

    /// <summary>
    /// Returns all monitors ordered by position.
    /// </summary>
    public static WpfScreen[] GetAllScreensOrdered()
    {
        var screens = Screen.AllScreens
            .OrderBy(s => s.Bounds.X)
            .ThenBy(s => s.Bounds.Y);

        return screens.Select(a => new WpfScreen(a)).ToArray();
    }

    public static WpfScreen Primary => new (Screen.PrimaryScreen);

    private WpfScreen(Screen screen)
    {
        m_Screen = screen;
        // Index comes from IndexOf over a fresh AllScreens list; a screen not found there yields
        // -1.
        Index = Screen.AllScreens.ToList().IndexOf(screen);
    }

    public int Index { get; }

    public static WpfScreen GetBestScreen(bool usePrimaryScreen)
    {
        // Picks the first screen whose primary flag equals usePrimaryScreen, so false selects a
        // secondary screen. With only one screen and false, it falls back to the first screen.
        WpfScreen? screen = AllScreens().FirstOrDefault(a => a.IsPrimary == usePrimaryScreen);
        screen ??= AllScreens().First();
        return screen;
    }

    public static void EnsureTopLeftOnScreen(Window window)
    {
        if (window is not null)
        {
            var topLeft = new Point(window.Left, window.Top);

            foreach (WpfScreen s in WpfScreen.AllScreens())
            {
                // Only the top-left point is tested against each working area; the rest of the
                // window may still lie off screen.
                if (s.m_Screen.WorkingArea.Contains(topLeft))
                {
                    return;
                }
            }

            // When no working area contains the corner, the window moves to the primary working
            // area's top-left corner, with its size unchanged.
            WpfScreen primaryScreen = WpfScreen.Primary;
            window.Left = primaryScreen.m_Screen.WorkingArea.Left;
            window.Top = primaryScreen.m_Screen.WorkingArea.Top;
        }
    }

    public bool IsPrimary => m_Screen.Primary;

    public string DeviceName => m_Screen.DeviceName;

    public void PlaceWindowFullscreen(Window window)
    {
        if (window == null) { throw new ArgumentNullException(nameof(window)); }

        Screen screen = m_Screen;
        var windowInteropHelper = new WindowInteropHelper(window);

        if (windowInteropHelper.Handle == IntPtr.Zero)
        {
            // The window hasn't been created yet.
            window.SourceInitialized += (_, _) => PlaceWindowFullScreen(window, screen);
        }
        else
        {
            PlaceWindowFullScreen(window, screen);
        }
    }

    private static void PlaceWindowFullScreen(Window window, Screen screen)
    {
        var source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
        // Without an HwndSource or composition target no device transform is known, so the window
        // is left untouched.
        if (source?.CompositionTarget == null) { return; }

        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.WindowState = WindowState.Normal;
        window.WindowStyle = WindowStyle.None;
        window.ResizeMode = ResizeMode.NoResize;

        // Transform from device to local
        Matrix matrix = source.CompositionTarget.TransformFromDevice;

        Point lt = matrix.Transform(new Point(screen.Bounds.Left, screen.Bounds.Top));
        // Width and height are transformed as a point, so they scale with the same device-to-local
        // factor as the corner. With a factor of 2/3, a 1920 × 1080 screen becomes 1280 × 720
        // units.
        Point rb = matrix.Transform(new Point(screen.Bounds.Width, screen.Bounds.Height));

        // The zero-size WindowChrome removes caption, glass and resize borders, so the client area
        // covers the whole window.
        System.Windows.Shell.WindowChrome.SetWindowChrome(window, new System.Windows.Shell.WindowChrome
        {
            CaptionHeight = 0,
            CornerRadius = new CornerRadius(0),
            GlassFrameThickness = new Thickness(0),
            ResizeBorderThickness = new Thickness(0),
            UseAeroCaptionButtons = false
        });

        window.Left = lt.X;
        window.Top = lt.Y;
        window.Width = rb.X;
        window.Height = rb.Y;
    }
}
