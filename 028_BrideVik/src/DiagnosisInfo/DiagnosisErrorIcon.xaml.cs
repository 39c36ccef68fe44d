/*
 * User control that shows a warning or a success image depending on an error state and raises
 * Click when a mouse button is pressed. It swaps its background and foreground colors as the mouse
 * enters or leaves. The constructor applies the resting colors and forces the warning image, so
 * the control starts in the error state until UpdateHasErrors(false) is called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BrideVik.DiagnosisInfo
{
    /// <summary>
    /// Interaction logic for DiagnosisErrorIcon.xaml
    /// </summary>
    public partial class DiagnosisErrorIcon : UserControl
    {
        private bool m_HasErrors;
        public event EventHandler Click;

        public DiagnosisErrorIcon()
        {
            InitializeComponent();

            this.MouseDown += DiagnosisErrorIcon_MouseDown;
            UpdateBackground();
            this.UpdateHasErrors(true, forceUpdate: true);
        }

        /// <summary>
        /// Reloads the image only when the state changes, unless forceUpdate is set.
        /// </summary>
        public void UpdateHasErrors(bool hasErrors, bool forceUpdate = false)
        {
            if (m_HasErrors != hasErrors || forceUpdate)
            {
                m_HasErrors = hasErrors;

                if (hasErrors)
                {
                    IconImage.Source = SharedControlUtilities.GetImageFromResource(@"_SectionInfoIcons\WarningHint.png");
                }
                else
                {
                    IconImage.Source = SharedControlUtilities.GetImageFromResource(@"_SectionInfoIcons\SucceededHint.png");
                }
            }
        }

        private void DiagnosisErrorIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Raised for any mouse button, not only the left one.
            Click?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateBackground()
        {
            if (!this.IsMouseOver)
            {
                this.Background = new SolidColorBrush(Color.FromRgb(103, 106, 134));
                this.Foreground = Brushes.White;
            }
            else
            {
                this.Background = new SolidColorBrush(Color.FromRgb(216, 216, 224));
                this.Foreground = Styles.Theme.UnifiedEBrush;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // IsMouseOver changes on enter and on leave, so the colors follow the pointer without
            // separate mouse handlers.
            if (e.Property == System.Windows.UIElement.IsMouseOverProperty)
            {
                this.UpdateBackground();
            }
        }
    }
}
