using System.Windows;
using BrideVik.TaskExecution;

namespace BrideVik
{
    /// <summary>A custom link to display the full error details.</summary>
    public class ShowErrorDetailsLink : OpenLink
    {
        #region DependencyProperties, Events


        /// <inheritdoc cref="ErrorText"/>
        public static readonly DependencyProperty ErrorTextProperty = DependencyProperty.Register(
            nameof(ErrorText),
            typeof(IMultiLanguageText),
            typeof(ShowErrorDetailsLink),
            new PropertyMetadata(null, ErrorTextPropertyChangedCallback));

        /// <summary>Error message to display.</summary>
        public IMultiLanguageText ErrorText
        {
            get => (IMultiLanguageText)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        /// <summary>
        /// The link's visibility follows ErrorText on every change.
        /// </summary>
        private static void ErrorTextPropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var label = (ShowErrorDetailsLink)d;
            label.ManageVisibility();
        }

        #endregion

        #region initialization

        /// <summary>Constructor.</summary>
        public ShowErrorDetailsLink()
        {
            // The visible link text comes from the text service and is bound to LinkText, not set
            // once.
            TextService.GetUiText("SharedControls.TaskExecutionDialog.ShowErrorDetails"
            ).BindToProperty(this, LinkTextProperty);
            // ErrorText is null at construction, so the link starts collapsed. It only appears
            // when an error is assigned.
            ManageVisibility();
        }

        #endregion

        /// <summary>Shows a dialog containing <see cref="ErrorText" />.</summary>
        /// <param name="owner">The window to use to make the dialog modal. If this is null the <see cref="Application.MainWindow"/> is used.</param>
        public void ShowErrorTextDialog(Window owner = null)
        {
            ShowErrorTextDialog(ErrorText, owner);
        }

        /// <summary>Shows a dialog containing <paramref name="errorText" />.</summary>
        /// <param name="errorText">Error to display in the dialog.</param>
        /// <param name="owner">Optional parent owner of the dialog. If this is null the <see cref="Application.MainWindow"/> is used.</param>
        public static void ShowErrorTextDialog(IMultiLanguageText errorText, Window owner = null)
        {
            // Without an error text no dialog is shown and the call does nothing.
            if (errorText == null)
            {
                return;
            }
            if (owner == null)
            {
                owner = Application.Current.MainWindow;
            }
            TaskExecutionErrorDetailsDialog.Show(owner, errorText);
        }

        private void ManageVisibility()
        {
            // The link is hidden whenever there is no error, so it never offers an empty details
            // dialog.
            Visibility = ErrorText != null ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
