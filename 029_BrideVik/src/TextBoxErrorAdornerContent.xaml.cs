/*
 * Shows the first validation error of a text box in a panel sized to the text box, and fades that
 * panel out after the box loses focus. The text box constructor wires up size, focus, click and
 * error-collection events, and Disconnect removes the same handlers. Losing focus starts a
 * three-second timer; its tick starts a two-second opacity fade, and when the fade completes the
 * panel is hidden. Gaining focus cancels both steps and shows the panel again, and clicking the
 * panel hides it at once.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace BrideVik
{
    /// <summary>
    /// Interaction logic for TextBoxErrorAdornerContent.xaml
    /// </summary>
    public partial class TextBoxErrorAdornerContent : Grid
    {
        TextBox m_TextBox = null;
        /// <summary>
        /// The running fade, or null when no fade is active; StopHideAnimation and the Completed
        /// handler both reset it.
        /// </summary>
        volatile Storyboard m_Storyboard = null;
        DispatcherTimer m_HideWaitTimer = null;
        /// <summary>
        /// The text box's live attached error list; CollectionChanged on it drives
        /// UpdateErrorContent.
        /// </summary>
        ReadOnlyObservableCollection<ValidationError> m_Errors;
        ValidationError m_CurrentErrorContent = null;
        const double m_MinWidth = 200.0;

        public TextBoxErrorAdornerContent()
        {
            InitializeComponent();
        }

        public TextBoxErrorAdornerContent(TextBox textBox) : this()
        {
            m_TextBox = textBox;
            m_TextBox.SizeChanged += new SizeChangedEventHandler(textBox_SizeChanged);
            m_TextBox.GotFocus += new RoutedEventHandler(m_TextBox_GotFocus);
            m_TextBox.LostFocus += new RoutedEventHandler(m_TextBox_LostFocus);
            this.errorPanel.MouseLeftButtonDown += new MouseButtonEventHandler(errorPanel_MouseLeftButtonDown);
            // Size is set before the errors are read so the panel matches the text box before any
            // text appears.
            UpdateSize();
            m_Errors = Validation.GetErrors(m_TextBox);
            ((INotifyCollectionChanged)m_Errors).CollectionChanged += new NotifyCollectionChangedEventHandler(HmiTextBoxAdornerContent_CollectionChanged);
            UpdateErrorContent();
        }

        public void Disconnect()
        {
            StopHideWaitTimer();
            StopHideAnimation();
            // Removing a newly built delegate works because delegates are equal when their target
            // and method match.
            m_TextBox.SizeChanged -= new SizeChangedEventHandler(textBox_SizeChanged);
            ((INotifyCollectionChanged)m_Errors).CollectionChanged -= new NotifyCollectionChangedEventHandler(HmiTextBoxAdornerContent_CollectionChanged);
            m_TextBox.GotFocus -= new RoutedEventHandler(m_TextBox_GotFocus);
            m_TextBox.LostFocus -= new RoutedEventHandler(m_TextBox_LostFocus);
            this.errorPanel.MouseLeftButtonDown -= new MouseButtonEventHandler(errorPanel_MouseLeftButtonDown);
        }

        private void errorPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StopHideWaitTimer();
            StopHideAnimation();
            this.errorPanel.Visibility = System.Windows.Visibility.Hidden;
        }

        private void m_TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            StartHideWaitTimer();
        }

        private void m_TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            StopHideWaitTimer();
            StopHideAnimation();
            this.errorPanel.Visibility = System.Windows.Visibility.Visible;
        }

        private void HmiTextBoxAdornerContent_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateErrorContent();
        }

        private void UpdateErrorContent()
        {
            // The old binding is cleared first so that a multi-language binding from an earlier
            // error cannot overwrite the new text.
            BindingOperations.ClearBinding(this.errorTextBlock, TextBlock.TextProperty);
            // Only the first error is shown; any others stay hidden until the errors ahead of them
            // are removed.
            m_CurrentErrorContent = m_Errors.Count > 0 ? m_Errors[0] : null;
            if (m_CurrentErrorContent != null)
            {
                IMultiLanguageText mlText = m_CurrentErrorContent.ErrorContent as IMultiLanguageText;
                if (mlText != null)
                {
                    mlText.BindToProperty(this.errorTextBlock, TextBlock.TextProperty);
                }
                else
                {
                    // Error content that is neither multi-language text nor a string gives a null
                    // Text.
                    this.errorTextBlock.Text = m_CurrentErrorContent.ErrorContent as string;
                }
            }
        }

        private void textBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSize();
        }

        private void UpdateSize()
        {
            this.errorPanel.Margin = new Thickness(0.0);
            this.adornedElementPlaceHolder.Width = m_TextBox.ActualWidth;
            this.adornedElementPlaceHolder.Height = m_TextBox.ActualHeight;
            // The panel is 2 units wider than the text box, so a 150-wide box gives a 152-wide
            // panel.
            this.errorPanel.Width = adornedElementPlaceHolder.Width + 2;
            // The width used for the overflow check is the larger of the panel width and its
            // MinWidth.
            double contentWidth = this.errorPanel.Width > this.errorPanel.MinWidth ? this.errorPanel.Width : this.errorPanel.MinWidth;
            Window window = Window.GetWindow(m_TextBox);
            if (window != null)
            {
                Point p = this.m_TextBox.PointToScreen(new Point(contentWidth, 0.0));
                p = window.PointFromScreen(p);
                Point p2 = window.PointFromScreen(this.m_TextBox.PointToScreen(new Point(this.m_TextBox.ActualWidth, 0.0)));
                double p2x = p2.X;
                double actualWidth = window.ActualWidth - 5.0;
                // If the content's right edge passes 5 units short of the window's right edge, the
                // panel is shifted left. For example, with the box's right edge at 700, content
                // ending at 900 and a window 805 wide (limit 800), xShift = 700 − 900 + 2 = −198,
                // so the content ends near 702.
                if (p.X > actualWidth)
                {
                    double xShift = p2x - p.X + 2.0;
                    Point p3 = m_TextBox.PointFromScreen(new Point(xShift, 0.0));
                    Point p4 = m_TextBox.PointFromScreen(new Point(0.0, 0.0));
                    // The difference between two PointFromScreen results turns the shift into the
                    // text box's own units.
                    xShift = p3.X - p4.X;
                    this.errorPanel.Margin = new Thickness(xShift, 0.0, 0.0, 0.0);
                }
            }
        }

        private void StartHideAnimation()
        {
            Duration duration = new Duration(new TimeSpan(0, 0, 0, 2));
            // FillBehavior.Stop makes opacity fall back to its base value once the fade ends.
            DoubleAnimation fadeOutAnimation = new DoubleAnimation() { From = 1.0, To = 0.0, Duration = duration, FillBehavior = FillBehavior.Stop };
            m_Storyboard = new Storyboard();
            m_Storyboard.Children.Add(fadeOutAnimation);
            Storyboard.SetTarget(m_Storyboard, this.errorPanel);
            Storyboard.SetTargetProperty(m_Storyboard, new PropertyPath(Border.OpacityProperty));
            m_Storyboard.Completed += new EventHandler(m_Storyboard_Completed);
            m_Storyboard.Begin();
            // Setting the base opacity to 0 after Begin keeps the panel invisible when the fade
            // stops, rather than snapping back to 1.
            this.errorPanel.Opacity = 0.0;
        }

        private void StopHideAnimation()
        {
            if (m_Storyboard != null)
            {
                m_Storyboard.Completed -= new EventHandler(m_Storyboard_Completed);
                m_Storyboard.Stop();
                m_Storyboard = null;
            }
            // Opacity is reset even when no fade is running, which undoes the 0 set in
            // StartHideAnimation.
            this.errorPanel.Opacity = 1.0;
        }

        private void StartHideWaitTimer()
        {
            StopHideWaitTimer();
            // This DispatcherTimer constructor starts the timer right away, so no Start call is
            // needed.
            m_HideWaitTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 3), DispatcherPriority.Normal, new EventHandler(timer_Tick), this.Dispatcher);
        }

        private void StopHideWaitTimer()
        {
            if (m_HideWaitTimer != null)
            {
                m_HideWaitTimer.Stop();
                m_HideWaitTimer = null;
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer timer = (DispatcherTimer)sender;
            // The timer is stopped so that it fires only once.
            timer.Stop();
            StartHideAnimation();
        }

        private void m_Storyboard_Completed(object sender, EventArgs e)
        {
            lock (this)
            {
                // The panel is hidden as well as transparent, so it no longer appears or receives
                // clicks.
                this.errorPanel.Visibility = System.Windows.Visibility.Hidden;
                if (m_Storyboard != null)
                {
                    m_Storyboard.Completed -= new EventHandler(m_Storyboard_Completed);
                    m_Storyboard.Stop();
                    m_Storyboard = null;
                }
            }
        }
    }
}
