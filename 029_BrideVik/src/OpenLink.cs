/*
 * A TextBlock that wraps one Hyperlink drawn in blue with no underline and a hand cursor. Instead
 * of navigating, a left mouse press anywhere on the block, or a navigation request from the
 * hyperlink, raises the bubbling LinkClicked event. Setting LinkText replaces the hyperlink's
 * content with the new text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace BrideVik
{
    /// <summary>A custom link.</summary>
    public class OpenLink : TextBlock
    {
        private readonly Hyperlink m_Hyperlink;

        /// <summary>Corresponding hyperlink.</summary>
        public Hyperlink Hyperlink => m_Hyperlink;

        #region DependencyProperties, Events

        /// <summary>Routed event for the link.</summary>
        public static readonly RoutedEvent LinkClickedEvent = EventManager.RegisterRoutedEvent("LinkClicked",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OpenLink));

        /// <inheritdoc />
        public event RoutedEventHandler LinkClicked
        {
            add => AddHandler(LinkClickedEvent, value);
            remove => RemoveHandler(LinkClickedEvent, value);
        }

        /// <inheritdoc cref="LinkText"/>
        public static readonly DependencyProperty LinkTextProperty = DependencyProperty.Register(
            nameof(LinkText),
            typeof(string),
            typeof(OpenLink),
            new PropertyMetadata(null, LinkTextPropertyChanged));

        /// <summary>Text of the link.</summary>
        public string LinkText
        {
            get => (string)GetValue(LinkTextProperty);
            set => SetValue(LinkTextProperty, value);
        }

        #endregion

        #region initialization

        /// <summary>Constructor.</summary>
        public OpenLink()
        {
            m_Hyperlink = new Hyperlink();
            m_Hyperlink.Foreground = Brushes.Blue;
            // The block takes the hyperlink's blue, so any text outside the hyperlink matches it.
            Foreground = m_Hyperlink.Foreground;
            Inlines.Add(m_Hyperlink);
            // A transparent background, unlike a null one, makes the whole block hit-testable, so
            // a press on empty space still reaches the preview handler.
            Background = Brushes.Transparent;
            // The preview handler runs before the hyperlink sees the press; marking it handled
            // keeps the press from going further.
            PreviewMouseLeftButtonDown += OpenEditorLink_MouseLeftButtonDown;
            m_Hyperlink.RequestNavigate += M_Hyperlink_RequestNavigate;
            // A null base URL falls back to an empty string, so the hyperlink always has a
            // NavigateUri set.
            m_Hyperlink.NavigateUri = new System.Uri(RootUrlProvider.UnifiedEBaseUrl ?? "");
            m_Hyperlink.Cursor = Cursors.Hand;
            m_Hyperlink.TextDecorations = null;
            Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Navigation is turned into LinkClicked and marked handled, so no enclosing navigation
        /// host acts on the request.
        /// </summary>
        private void M_Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(LinkClickedEvent));
            e.Handled = true;
        }

        private void OpenEditorLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(LinkClickedEvent));
            e.Handled = true;
        }

        /// <summary>
        /// Each change clears the hyperlink and adds a nested TextBlock with the new text; a null
        /// LinkText leaves an empty block.
        /// </summary>
        private static void LinkTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var label = (OpenLink)d;
            label.m_Hyperlink.Inlines.Clear();
            label.m_Hyperlink.Inlines.Add(new TextBlock {Text = label.LinkText});
        }

        #endregion
    }
}
