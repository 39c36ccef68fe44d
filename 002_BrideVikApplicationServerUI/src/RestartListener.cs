/*
 * Offers the user a restart once the server reports that one is required, but only while the main
 * window is visible, not minimized and no dialog is open. The check runs at construction, on
 * window visibility and window state changes, and on any property change of the RestartRequired
 * listener. When the window conditions are not met, a one-second timer retries until they are or
 * until the flag clears. The question is asked at most once per instance, and a Yes answer marks
 * the restart as requested and exits the main window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace BrideVik.ApplicationServer.UI
{
    public class RestartListener
    {
        private readonly MainWindow m_Window;
        private DispatcherTimer m_CheckTimer;
        private readonly ServerStatusProvider m_ServerStatusProvider;
        /// <summary>
        /// Set once the question has been answered, whatever the answer, so later triggers never
        /// show it again.
        /// </summary>
        private bool m_AlreadyShown;
    
        /// <summary>
        /// Initializes a new instance of the <see cref="RestartListener"/> class.
        /// </summary>
        /// <param name="mainWindow">The main window.</param>
        /// <param name="serverStatusProvider">The restart required provider.</param>
        /// <exception cref="System.ArgumentNullException">
        /// mainWindow
        /// or
        /// serverStatusProvider
        /// </exception>
        public RestartListener(MainWindow mainWindow, ServerStatusProvider serverStatusProvider)
        {
            if (mainWindow == null)
            {
                throw new ArgumentNullException("mainWindow");
            }
            if (serverStatusProvider == null)
            {
                throw new ArgumentNullException("serverStatusProvider");
            }

            m_ServerStatusProvider = serverStatusProvider;
            m_Window = mainWindow;
            m_Window.Closed += m_Window_Closed;
            m_Window.IsVisibleChanged += m_Window_IsVisibleChanged;
            m_Window.StateChanged += m_Window_StateChanged;
            // An empty property name subscribes to every property change. The weak event manager
            // keeps the listener from holding this object alive.
            PropertyChangedEventManager.AddHandler(serverStatusProvider.RestartRequired, Handler, string.Empty);
            // Exceptions from the first check are swallowed so that construction still succeeds if
            // the server state cannot be read.
            try
            {
                if (serverStatusProvider.RestartRequired.IsFailed)
                {
                    TryShowRestartRequiredMessage();
                }
            }
            catch (Exception)
            {
                // Ignore all exceptions.
            }
        }

        /// <summary>
        /// Restoring a minimized window re-checks at once instead of waiting for the next timer
        /// tick.
        /// </summary>
        void m_Window_StateChanged(object sender, EventArgs e)
        {
            TryShowRestartRequiredMessage();
        }

        void m_Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (m_Window.IsVisible)
            {
                TryShowRestartRequiredMessage();
            }
        }

        void Handler(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // If the flag is clear nothing is queued. A cleared flag stops the retry timer on its
            // next tick through TryShowRestartRequiredMessage.
            if (m_ServerStatusProvider.RestartRequired.IsFailed)
            {
                var application = Application.Current;
                if (application == null)
                {
                    return;
                }
                var window = application.MainWindow;
                if (window == null)
                {
                    return;
                }
                // The check is posted to the main window's dispatcher at ApplicationIdle priority,
                // so it runs after pending work. It is skipped if there is no current application
                // or main window.
                window.Dispatcher.BeginInvoke(
                    new Action(() =>
                               {
                                   TryShowRestartRequiredMessage();
                               }), DispatcherPriority.ApplicationIdle);
            }
        }

        void m_Window_Closed(object sender, EventArgs e)
        {
            // Removes the subscription when the window closes, so the listener stops reacting to
            // state changes.
            PropertyChangedEventManager.RemoveHandler(m_ServerStatusProvider.RestartRequired, Handler, string.Empty);
        }

        private void TryShowRestartRequiredMessage()
        {
            if (m_ServerStatusProvider.RestartRequired.IsFailed)
            {
                // Any of these conditions delays the message: an open dialog, a hidden window or a
                // minimized window.
                if (MainWindow.IsDialogOpened() || !m_Window.IsVisible || m_Window.WindowState == WindowState.Minimized)
                {
                    // Only one retry timer exists at a time, so repeated triggers while waiting do
                    // not stack timers.
                    if (m_CheckTimer == null)
                    {
                        // The timer runs on the dispatcher of the calling thread and re-runs this
                        // method every 1000 ms.
                        m_CheckTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher.CurrentDispatcher);
                        m_CheckTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                        m_CheckTimer.Tick += (sender, args) => TryShowRestartRequiredMessage();
                        m_CheckTimer.Start();
                    }
                    return;
                }

                // Once the message can be shown, the timer is stopped first so that no tick
                // re-enters while the question is open.
                if (m_CheckTimer != null)
                {
                    m_CheckTimer.Stop();
                    m_CheckTimer = null;
                }

                ShowRestartRequiredMessage();
            }
            else
            {
                // The flag has cleared, so any pending retry is no longer needed.
                if (m_CheckTimer != null)
                {
                    m_CheckTimer.Stop();
                    m_CheckTimer = null;
                }
            }
        }

        private void ShowRestartRequiredMessage()
        {
            if (m_AlreadyShown)
            {
                return;
            }
            var questionResult = FeedbackDialog.ShowQuestionMessage(
                        TextService.GetUiInstanceString("RestartRequiredAction.Feedback.Title"),
                        TextService.GetUiInstanceString("RestartRequiredAction.Feedback.Message"));
            // Set after the dialog returns, so every answer, including No, suppresses later
            // prompts.
            m_AlreadyShown = true;
            if (questionResult == QuestionResult.Yes)
            {
                // Yes records the restart request on the application before the window exits.
                App.IsRestartRequested = true;
                m_Window.Exit();
            }
        }
    }
}
