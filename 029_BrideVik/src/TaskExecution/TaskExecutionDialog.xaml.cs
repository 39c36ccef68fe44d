/*
 * Shows a progress window while an asynchronous routine runs, then reports how it ended. A private
 * constructor sets the title, the description and the button text. The static ShowDialog shows the
 * window modally on the caller's thread. ShowInOwnThread instead builds it on a new STA thread
 * with its own dispatcher loop and returns once it is visible. On load the routine is awaited
 * once, and its result in m_Result either closes the dialog with a DialogResult or replaces the
 * progress indicator with a result image, text and an optional details link; while m_Result is
 * null, closing asks the user to confirm.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using BrideVik.Shared;

namespace BrideVik.TaskExecution
{
    public partial class TaskExecutionDialog : ExtendedDialogWindow
    {
        /// <summary>
        /// Awaited once when the window loads; if it is null nothing runs and m_Result stays null.
        /// </summary>
        private readonly Func<Task<TaskExecutionResult>> m_Exceute;
        /// <summary>
        /// Stays null until the routine returns or throws; OnClosing reads null as "still running".
        /// </summary>
        private TaskExecutionResult m_Result;
        private readonly bool m_ShowCloseWarningMessage;
        /// <summary>
        /// Set only by ShowInOwnThread; it makes OnClosed shut down this window's dispatcher so
        /// that the dedicated thread's Dispatcher.Run returns.
        /// </summary>
        private bool m_ShowInOwnThread;

        /// <summary>
        /// When set, the continue button shuts the dialog's own dispatcher down instead of closing
        /// the window (for a dialog shown in its own thread).
        /// </summary>
        public bool UseShutdownOnClose { get; set; }
        /// <summary>
        /// Set only through ShowDialog; when true, the dialog closes itself after the routine
        /// instead of showing the result.
        /// </summary>
        private bool m_CloseAfterExecuted;

        /// <summary>
        /// Constructor
        /// </summary>
        public TaskExecutionDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates an instance of the <see cref="TaskExecutionDialog"/> class and shows it.
        /// The dialog is show in an own thread and the function returns to its caller after the dialog is visible.
        /// If the dialog is closed, it calls the <see cref="Dispatcher.BeginInvokeShutdown"/>.
        /// </summary>
        /// <remarks>
        /// This function is needed, if a dialog is shown in a non window thread.
        /// </remarks>
        public static TaskExecutionDialog ShowInOwnThread(IMultiLanguageText title, 
            IMultiLanguageText actionDescription, 
            Func<Task<TaskExecutionResult>> executionRoutine,
            CloseButtonType closeButtonType,
            bool showCloseWarningMessage = true,
            bool useShutdownOnClose = true)
        {
            TaskExecutionDialog wnd = null;
            // Signalled on the new thread right after Show, so the caller neither returns before
            // wnd is assigned nor before the window is visible.
            ManualResetEvent ev = new ManualResetEvent(false);
            Thread t = new Thread(() =>
            {
                wnd = new TaskExecutionDialog(title, actionDescription, executionRoutine, closeButtonType, showCloseWarningMessage);
                wnd.m_ShowInOwnThread = true;
                wnd.UseShutdownOnClose = useShutdownOnClose;
                wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                wnd.Show();
                ev.Set();
                wnd.Topmost = true;
                // Runs this thread's message loop, which returns only when the dispatcher is shut
                // down by OnClosed or ContinueButton_OnClick, letting the thread end.
                System.Windows.Threading.Dispatcher.Run();
            });

            // WPF windows require a single-threaded apartment.
            t.TrySetApartmentState(ApartmentState.STA);
            t.Start();
            ev.WaitOne();
            ev.Dispose();

            // The returned window belongs to the new thread, so other threads must reach it
            // through its Dispatcher, since WPF objects are bound to their creating thread.
            return wnd;
        }

        private TaskExecutionDialog(
            IMultiLanguageText title,
            IMultiLanguageText actionDescription, 
            Func<Task<TaskExecutionResult>> executionRoutine,
            CloseButtonType closeButtonType,
            bool showCloseWarning = true,
            bool waitUntilFinished = false)
        {
            InitializeComponent();
            m_ShowCloseWarningMessage = showCloseWarning;
            if (title == null)
            {
                throw new ArgumentNullException(nameof(title));
            }

            if (actionDescription == null)
            {
                throw new ArgumentNullException(nameof(actionDescription));
            }

            Title = title.Text;
            currentText.Text = actionDescription.Text;
            m_Exceute = executionRoutine;

            BindingOperations.ClearAllBindings(continueButton);
            // The resource key is built from the enum value's name, so a value named X reads
            // "SharedControls.TaskExecutionDialog.X". Existing bindings are cleared first so that
            // only this binding sets Content.
            TextService.GetUiText("SharedControls.TaskExecutionDialog." + closeButtonType).BindToProperty(continueButton, ContentProperty);

            // Keeps the continue button disabled until the routine finishes; the load handler
            // enables it after the await.
            if (waitUntilFinished)
            {
                continueButton.IsEnabled = false;
            }

            Loaded += TaskExecutionDialog_Loaded;
        }

        public static bool? ShowDialog(
            Window owner,
            IMultiLanguageText title,
            IMultiLanguageText actionDescription,
            Func<Task<TaskExecutionResult>> executionRoutine,
            CloseButtonType closeButtonType,
            bool showCloseWarningMessage = true,
            bool closeAfterExecuted = false,
            ITaskExecutionDialogClient client = null,
            bool waitUntilFinished = false)
        {
            TaskExecutionDialog dlg = new TaskExecutionDialog(title, actionDescription, executionRoutine, closeButtonType, showCloseWarningMessage, waitUntilFinished)
            {
                Owner = owner,
                m_CloseAfterExecuted = closeAfterExecuted
            };

            if (client != null)
            {
                client.SetDialog(dlg);
            }

            dlg.ShowDialog();
            // Holds the value set by the load handler when closeAfterExecuted is on.
            return dlg.DialogResult;
        }

        private async void TaskExecutionDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribed first so the routine runs only once, even if Loaded is raised again.
            Loaded -= TaskExecutionDialog_Loaded;

            if (m_Exceute != null)
            {
                // execute the task
                try
                {
                    // The await resumes on the window's dispatcher context, so the code after it
                    // can touch the controls directly.
                    m_Result = await m_Exceute();
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                    // An exception is logged and turned into an Error result that carries no text.
                    m_Result = new TaskExecutionResult(TaskExecutionResultType.Error, null);
                }

                continueButton.IsEnabled = true;

                if (m_CloseAfterExecuted)
                {
                    try
                    {
                        // True only for a Succeeded result; any other state or a null result gives
                        // false. Setting DialogResult throws InvalidOperationException when the
                        // window was not shown with ShowDialog, as in ShowInOwnThread, so the
                        // failure is only logged and Close still runs.
                        DialogResult = m_Result?.State == TaskExecutionResultType.Succeeded;
                    }
                    catch (Exception ex)
                    {
                        AppTracer.WriteLine(ex);
                    }

                    Close();
                }
                else if (IsVisible)
                {
                    // display the result
                    if (m_Result.ResultText != null)
                    {
                        currentText.Text = m_Result.ResultText.Text;
                    }

                    // Only Error gets the error image; every other state gets the success image.
                    if (m_Result.State == TaskExecutionResultType.Error)
                    {
                        resultImage.Source = SharedControlUtilities.GetImageFromResource("error.png");
                    }
                    else
                    {
                        resultImage.Source = SharedControlUtilities.GetImageFromResource("succeeded.png");
                    }

                    // show the result image and hide the progress indicator
                    resultImage.Visibility = Visibility.Visible;
                    progressIndicator.Visibility = Visibility.Hidden;

                    // show details link if available
                    if (m_Result.DetailedErrorText != null)
                    {
                        // The link appears only when detailed error text exists; clicking it opens
                        // that text.
                        DisplayDetailsLink.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        DisplayDetailsLink.Visibility = Visibility.Hidden;
                    }
                }

            }
        }

        /// <summary>
        /// Lets the routine or a client report progress; the call must run on the dialog's own
        /// thread.
        /// </summary>
        public void UpdateCurrentText(string newText)
        {
            currentText.Text = newText;
        }

        /// <summary>
        /// Raises the <see cref="Window.Closed"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (m_ShowInOwnThread)
            {
                // In own-thread mode, stops the dedicated thread's message loop once the window is
                // gone.
                Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Raises the <see cref="Window.Closing"/> event.
        /// </summary>
        /// <param name="e">An <see cref="CancelEventArgs"/> that contains the event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // A null m_Result means the routine has not finished or none was given. The user must
            // confirm leaving, and any answer other than Yes cancels the close.
            if ((m_Result == null) && m_ShowCloseWarningMessage)
            {
                if (FeedbackDialog.ShowQuestionMessage(Title, TextService.GetUiInstanceString("SharedControls.TaskExecutionDialog.Feedback.ContinueText"),
                    false, FeedbackType.Warning, this) != QuestionResult.Yes)
                {
                    // user selected stay cancel the close
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        private void ContinueButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (UseShutdownOnClose)
            {
                // Ends the dialog's dispatcher instead of closing the window; this path is set up
                // by ShowInOwnThread, where the window runs on its own thread.
                Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Displays the details of the last run.
        /// </summary>
        private void DisplayDetailsLink_OnLinkClicked(object sender, RoutedEventArgs e)
        {
            // close dialog
            Close();

            // The window is already closed at this point; the result's detailed text is passed to
            // the link, which shows it with this dialog's owner as parent.
            DisplayDetailsLink.ErrorText = m_Result?.DetailedErrorText;
            DisplayDetailsLink.ShowErrorTextDialog(Owner);
        }
    }
}
