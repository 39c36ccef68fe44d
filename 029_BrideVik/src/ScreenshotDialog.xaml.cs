/*
 * A dialog tied to one reference window: it shows that window's current rendered size, resizes it
 * to typed values, and saves PNG snapshots of its outer frame or content area into a per-user
 * folder. The constructor subscribes to the window's SizeChanged and Closed events, and OnClosed
 * removes both handlers. Failures in resizing, capturing or opening the folder are caught and
 * written to the tracer, so the UI never sees them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace BrideVik
{
    public partial class ScreenshotDialog : ExtendedDialogWindow
    {
        /// <summary>
        /// Set to true by the constructor; nothing in this class sets it back to false.
        /// </summary>
        public static bool ScreenshotDialogCreated { get; private set; }

        /// <summary>
        /// The window that every button acts on; the constructor rejects null, so later handlers
        /// can use it without checks.
        /// </summary>
        private readonly Window m_ReferenceWindow;

        public ScreenshotDialog(Window referenceWindow)
        {
            if (referenceWindow == null)
            {
                throw new ArgumentNullException(nameof(referenceWindow));
            }

            InitializeComponent();

            m_ReferenceWindow = referenceWindow;
            m_ReferenceWindow.SizeChanged += ReferenceWindow_SizeChanged;
            // Closing the reference window also closes this dialog, which then unsubscribes in
            // OnClosed.
            m_ReferenceWindow.Closed += M_ReferenceWindow_Closed;

            UpdateCurrentSizeLabel();

            ScreenshotDialogCreated = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Detaching here stops the reference window's events from holding this closed dialog
            // and calling into it.
            m_ReferenceWindow.SizeChanged -= ReferenceWindow_SizeChanged;
            m_ReferenceWindow.Closed -= M_ReferenceWindow_Closed;
        }

        private void M_ReferenceWindow_Closed(object sender, EventArgs e)
        {
            Close();
        }

        private void ReferenceWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateCurrentSizeLabel();
        }

        private void UpdateCurrentSizeLabel()
        {
            // Uses ActualWidth/ActualHeight, the rendered size in device-independent units, not
            // the requested Width/Height.
            CurrentSizeLabel.Text = string.Format("Current size is {0} x {1}", m_ReferenceWindow.ActualWidth, m_ReferenceWindow.ActualHeight);
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SnapshotOuterButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The outer snapshot includes the window frame; both buttons capture at scale 1.0.
            CaptureWindowSnapshot(false, 1.0);
        }

        private void SnapshotInnerButton_OnClick(object sender, RoutedEventArgs e)
        {
            CaptureWindowSnapshot(true, 1.0);
        }

        private void ResizeWindowButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both values are parsed before either is assigned, so if the height text fails to
                // parse the width is not changed either.
                double width = double.Parse(WidthTextBox.Text);
                double height = double.Parse(HeightTextBox.Text);

                m_ReferenceWindow.Width = width;
                m_ReferenceWindow.Height = height;
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }
        }

        private void CaptureWindowSnapshot(bool contentOnly, double scale)
        {
            try
            {
                System.Windows.Media.Imaging.BitmapSource bitmap;
                if (contentOnly == true)
                {
                    bitmap = WindowSnapshotUtilities.GetContentImage(m_ReferenceWindow, scale);
                }
                else
                {
                    bitmap = WindowSnapshotUtilities.GetOuterImage(m_ReferenceWindow, scale);
                }

                // For an 800 x 600 pixel bitmap the name holds 800, 600 and the local time to the
                // second, ending in .png.
                string filename = string.Format("UnifiedE_{0}_{1}_{2:yyyyMMdd_HHmmss}.png", bitmap.PixelWidth, bitmap.PixelHeight, DateTime.Now);

                string directory = GetSnapshotsDirectory();

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                string filePath = Path.Combine(directory, filename);
                WindowSnapshotUtilities.SaveBitmapAsPng(bitmap, filePath);
            }
            catch (Exception ex)
            {
                // Only the message is traced, and no file is written.
                AppTracer.WriteLine("Error capturing snapshot: " + ex.Message);
            }
        }

        private static string GetSnapshotsDirectory()
        {
            // A fixed subfolder of the current user's roaming application-data folder, shared by
            // snapshot saving and the open-folder button.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Unified-E");
        }

        private void OpenDirectoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string directoryPath = GetSnapshotsDirectory();

                if (!Directory.Exists(directoryPath))
                {
                    // The folder is created first so that opening it works before any snapshot has
                    // been saved.
                    Directory.CreateDirectory(directoryPath);
                }

                Process.Start(directoryPath);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }
        }
    }
}
