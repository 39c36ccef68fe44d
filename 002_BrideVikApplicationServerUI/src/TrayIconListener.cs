/*
 * Ties a tray icon to the server status. It builds the icon's Open and Exit menu, opens or
 * restores the main window on a double click, and keeps the tool tip on the application name plus
 * the current state text. The constructor subscribes to the icon and the status provider; Dispose
 * removes both handlers and disposes the icon, so the listener owns it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using BrideVik.ApplicationServer.UI.TaskbarNotification;

namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// Shows the server state in the tray icon's tool tip and opens the window on a double click;
    /// its menu opens the window or exits the App Manager (which stops the service as Exit does).
    /// </summary>
    public sealed class TrayIconListener : IDisposable
    {
        private readonly TaskbarIcon m_NotifyIcon;
        private readonly ServerStatusProvider m_ServerStatusProvider;

        public TrayIconListener(TaskbarIcon notifyIcon, ServerStatusProvider serverStatusProvider)
        {
            m_NotifyIcon = notifyIcon ?? throw new ArgumentNullException(nameof(notifyIcon));
            m_ServerStatusProvider = serverStatusProvider ?? throw new ArgumentNullException(nameof(serverStatusProvider));

            var openItem = new MenuItem { Header = TextService.GetUiText("TrayIcon.Open").Text };
            openItem.Click += (sender, args) => OpenWindow();
            var exitItem = new MenuItem { Header = TextService.GetUiText("TrayIcon.Exit").Text };
            exitItem.Click += (sender, args) =>
            {
                // Both flags are set before Shutdown is called, so they are already in place while
                // the application shuts down.
                App.IsExitForced = true;
                App.IsServiceShutdownForced = true;
                Application.Current.Shutdown();
            };
            m_NotifyIcon.ContextMenu = new ContextMenu { Items = { openItem, exitItem } };
            m_NotifyIcon.TrayMouseDoubleClick += NotifyIcon_TrayMouseDoubleClick;
            m_ServerStatusProvider.PropertyChanged += ServerStatusProvider_PropertyChanged;
            m_NotifyIcon.ForceCreate();
            // PropertyChanged only reports later changes, so the tool tip is filled once here from
            // the current state.
            UpdateToolTip();
        }

        public void Dispose()
        {
            m_ServerStatusProvider.PropertyChanged -= ServerStatusProvider_PropertyChanged;
            m_NotifyIcon.TrayMouseDoubleClick -= NotifyIcon_TrayMouseDoubleClick;
            m_NotifyIcon.Dispose();
        }

        private void NotifyIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            OpenWindow();
        }

        /// <summary>
        /// Without a main window, this hands over to App.ShowWindow and returns. Otherwise a
        /// minimized window is restored to Normal and activated; a maximized window stays
        /// maximized.
        /// </summary>
        private static void OpenWindow()
        {
            var window = Application.Current.MainWindow;
            if (window == null)
            {
                App.ShowWindow(true);
                return;
            }

            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }

            window.Activate();
        }

        private void ServerStatusProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other property leave the tool tip as it is.
            if (e.PropertyName == nameof(ServerStatusProvider.StateText))
            {
                UpdateToolTip();
            }
        }

        private void UpdateToolTip()
        {
            var stateText = m_ServerStatusProvider.StateText?.Text;
            // A state text of "Running" gives the name, a line break and then "Running". A null or
            // empty state text gives the name alone.
            m_NotifyIcon.ToolTipText = string.IsNullOrEmpty(stateText) ? App.ApplicationName : App.ApplicationName + Environment.NewLine + stateText;
        }
    }
}
