/*
 * A clickable history button that raises Click on a left mouse press and swaps its border brush
 * while the mouse is over it.
 */
using BrideVik.Styles;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BrideVik.ApplicationServer.UI.UserControls
{
    public partial class ShowHistoryButton
    {
        private bool m_IsHovering;

        public ShowHistoryButton()
        {
            InitializeComponent();
            // Applies the non-hover brush from the start, before any mouse event.
            UpdateHovering();
        }

        public event EventHandler Click;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }

            // Marks the press as handled so it is not routed further to parent elements.
            e.Handled = true;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            m_IsHovering = true;
            UpdateHovering();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            m_IsHovering = false;
            UpdateHovering();
        }

        private void UpdateHovering()
        {            
            // Hovering uses a fixed RGB brush; otherwise the theme's UnifiedEBrush is used.
            Border.BorderBrush = m_IsHovering
                ? new SolidColorBrush(Color.FromRgb(216, 216, 224))
                : Theme.UnifiedEBrush;
        }
    }
}
