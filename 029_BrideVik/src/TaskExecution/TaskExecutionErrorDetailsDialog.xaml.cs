using System;
using System.Windows;
using BrideVik.Shared;

namespace BrideVik.TaskExecution
{
    public partial class TaskExecutionErrorDetailsDialog : ExtendedDialogWindow
    {
        /// <summary>
        /// Constructor
        /// </summary>
        private TaskExecutionErrorDetailsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows a new instance of the <see cref="TaskExecutionErrorDetailsDialog"/> as modal dialog.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="errorText">Error text that shall be displayed. </param>
        public static void Show(Window owner, IMultiLanguageText errorText)
        {
            // Both arguments are required; the details window is always modal to an owner.
            if (owner == null)
            {
                throw new ArgumentNullException(nameof(owner));
            }

            if (errorText == null)
            {
                throw new ArgumentNullException(nameof(errorText));
            }

            var dlg = new TaskExecutionErrorDetailsDialog
            {
                Owner = owner,
            };

            // The text is copied once, so later changes to errorText are not shown.
            dlg.ErrorTextBox.Text = errorText.Text;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Implements the behavior of the close button.
        /// </summary>
        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
