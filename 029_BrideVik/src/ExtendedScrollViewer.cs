/*
 * A ScrollViewer that keeps right and bottom padding of MarginExtent while the vertical or
 * horizontal scroll bar is computed as visible, and zero padding on that side otherwise.
 * UpdatePadding does the work and runs on every ScrollChanged and whenever either property
 * changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideVik
{
    public class ExtendedScrollViewer : ScrollViewer
    {
        #region Dependency Properties
       
        /// <summary>
        /// Defaults to 3.0. Both properties share PropertyChangedCallback, so a new value is
        /// applied at once rather than on the next scroll.
        /// </summary>
        public static readonly DependencyProperty MarginExtentProperty =
            DependencyProperty.Register(nameof(MarginExtent), typeof(double), typeof(ExtendedScrollViewer),
                new PropertyMetadata(3.0, PropertyChangedCallback));

        /// <summary>
        /// When false, UpdatePadding does nothing, so whatever Padding was last set stays in place.
        /// </summary>
        public static readonly DependencyProperty IsAutoPaddingEnabledProperty =
            DependencyProperty.Register(nameof(IsAutoPaddingEnabled), typeof(bool), typeof(ExtendedScrollViewer),
                new PropertyMetadata(true, PropertyChangedCallback));

        #endregion
        #region Properties

        public double MarginExtent
        {
            get => (double)GetValue(MarginExtentProperty);
            set => SetValue(MarginExtentProperty, value);
        }

        public bool IsAutoPaddingEnabled
        {
            get => (bool)GetValue(IsAutoPaddingEnabledProperty);
            set => SetValue(IsAutoPaddingEnabledProperty, value);
        }

        #endregion
        #region Events

        /// <summary>
        /// The cast holds because only properties registered on ExtendedScrollViewer use this
        /// callback.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ExtendedScrollViewer)d).UpdatePadding();

        #endregion
        public ExtendedScrollViewer()
        {
            ScrollChanged += ExtendedScrollViewer_ScrollChanged;
        }

        private void ExtendedScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) => UpdatePadding();

        /// <summary>
        /// Left and top stay 0. For example, with the vertical bar visible, the horizontal bar
        /// hidden and MarginExtent 3, the result is Thickness(0,0,3,0).
        /// </summary>
        private void UpdatePadding()
        {
            if (IsAutoPaddingEnabled)
            {
                bool verticalVisible = ComputedVerticalScrollBarVisibility == Visibility.Visible;
                bool horizontalVisible = ComputedHorizontalScrollBarVisibility == Visibility.Visible;

                Thickness newPadding = new Thickness(0, 0, verticalVisible ? MarginExtent : 0, horizontalVisible ? MarginExtent : 0);

                // Padding is written only when it differs, so the frequent ScrollChanged calls do
                // not repeat an identical property write.
                if (newPadding != Padding)
                {
                    Padding = newPadding;
                }
            }
        }
    }
}
