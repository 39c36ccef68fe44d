using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BrideVik
{
    /// <summary>
    /// Extended popup control which closes automatically if the root window is deactivated or on escape pressed.
    /// </summary>
    public class ExtendedPopup : Popup
    {
        /// <summary>
        /// Close the popup automatically on focus loss or escape.
        /// </summary>
        public bool CloseAutomatically { get; set; } = true;

        #region initialization

        /// <summary>Constructor.</summary>
        public ExtendedPopup()
        {
        }

        #endregion

        #region private members

        private bool m_IsOpen;
        private Window m_RootWindow;
        private UIElement m_Child;

        /// <inheritdoc />
        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);

            if (!m_IsOpen)
            {                
                // searching for the window in two steps
                // if the window is between (logically) -> logical tree walk fails
                // VisualTreeWalk gets the root window
                m_RootWindow = Window.GetWindow(this);
                if (m_RootWindow == null)
                {
                    // UIUtilities.FindVisualParent won't work
                    // the root object of a popup is detached from the visual tree
                    m_RootWindow = UIUtilities.FindLogicalParent<Window>(this);
                }
                if (m_RootWindow != null)
                {
                    // These handlers are removed in OnClosed, so a closed popup no longer reacts
                    // to the window's mouse, key or activation events.
                    m_RootWindow.PreviewMouseDown += wnd_PreviewMouseDown;
                    m_RootWindow.Deactivated += M_RootWindow_Deactivated;
                    m_RootWindow.PreviewKeyDown += M_RootWindow_PreviewKeyDown;
                }
            }

            if (Child != null)
            {
                // The child gets focus so that keyboard input goes to the popup content.
                m_Child = Child;
                m_Child.Focus();
            }
        }

        /// <inheritdoc />
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            // No context menu opens from inside the popup.
            e.Handled = true;
            base.OnContextMenuOpening(e);
        }

        private void M_RootWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!CloseAutomatically)
            {
                return;
            }
            if (e.Key == Key.Escape)
            {
                // Handling Escape keeps it from also acting on other controls in the window.
                IsOpen = false;
                e.Handled = true;
            }
        }

        private void M_RootWindow_Deactivated(object sender, EventArgs e)
        {
            if (!CloseAutomatically)
            {
                return;
            }
            // Switching to another window or application closes the popup.
            IsOpen = false;
        }

        /// <inheritdoc />
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            if (m_RootWindow != null)
            {
                m_RootWindow.PreviewMouseDown -= wnd_PreviewMouseDown;
                m_RootWindow.Deactivated -= M_RootWindow_Deactivated;
                m_RootWindow.PreviewKeyDown -= M_RootWindow_PreviewKeyDown;
                // The window is looked up again on the next open, because the popup may have moved
                // to another window.
                m_RootWindow = null;
            }

            m_IsOpen = false;
        }

        private void wnd_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!CloseAutomatically)
            {
                return;
            }
            // close the underlying popup after a mouse click outside the popup
            var popup = (FrameworkElement)Child;
            // The click position is taken relative to the child. With a 200×100 child, a click at
            // (250, 40) lies outside and closes the popup.
            var clickPos = e.GetPosition(popup);
            if (!new Rect(0, 0, popup.ActualWidth, popup.ActualHeight).Contains(clickPos))
            {
                // Handling the press means a click outside only closes the popup and does not also
                // act on the control beneath it.
                e.Handled = true;
                IsOpen = false;
            }
        }

        #endregion
    }
}
