/*
 * Shows a title text whose weight and rotation follow two flags; all three values are dependency
 * properties that share one change callback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrideVik
{
    /// <summary>
    /// Title bar of a SplitterPanel: shows Title, turned upright while the panel is collapsed to
    /// the side, and in bold while the panel's child is active.
    /// </summary>
    public class TitleBar : ContentControl
    {
        /// <summary>
        /// A change to Title, IsVertically or IsActive goes through OnAppearanceChanged, which
        /// rewrites the text, weight and rotation together.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(TitleBar), new PropertyMetadata(null, OnAppearanceChanged));

        public static readonly DependencyProperty IsVerticallyProperty =
            DependencyProperty.Register("IsVertically", typeof(bool), typeof(TitleBar), new PropertyMetadata(false, OnAppearanceChanged));

        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(TitleBar), new PropertyMetadata(false, OnAppearanceChanged));

        /// <summary>
        /// Titles that are too long are cut with an ellipsis instead of wrapping.
        /// </summary>
        private readonly TextBlock m_TextBlock = new TextBlock { Margin = new Thickness(4, 2, 4, 2), TextTrimming = TextTrimming.CharacterEllipsis };

        public TitleBar()
        {
            Background = Styles.Theme.ViewPanelTitleBackgroundBrush;
            Content = m_TextBlock;
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool IsVertically
        {
            get { return (bool)GetValue(IsVerticallyProperty); }
            set { SetValue(IsVerticallyProperty, value); }
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        private static void OnAppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The text block stays empty until one of the three properties changes, since the
            // constructor sets none of them.
            var titleBar = (TitleBar)d;
            titleBar.m_TextBlock.Text = titleBar.Title;
            titleBar.m_TextBlock.FontWeight = titleBar.IsActive ? FontWeights.Bold : FontWeights.Normal;
            // A LayoutTransform rather than a render transform, so layout measures the rotated
            // text and the bar takes its turned size.
            titleBar.m_TextBlock.LayoutTransform = titleBar.IsVertically ? new RotateTransform(90) : Transform.Identity;
        }
    }
}
