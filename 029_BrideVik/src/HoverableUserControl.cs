using System.Windows.Controls;
using System.Windows.Input;

namespace BrideVik
{
    /// <summary>
    /// User control that knows whether the mouse is over it; derived controls restyle in
    /// OnIsHoveringChanged.
    /// </summary>
    public class HoverableUserControl : UserControl
    {
        private bool m_IsHovering;

        public bool IsHovering
        {
            get { return m_IsHovering; }
            private set
            {
                if (m_IsHovering != value)
                {
                    m_IsHovering = value;
                    OnIsHoveringChanged();
                }
            }
        }

        protected virtual void OnIsHoveringChanged()
        {
        }

        /// <summary>
        /// The given hovering opacity while the mouse is over the control, else fully opaque.
        /// </summary>
        protected double GetOpacity(double hoveringOpacity)
        {
            return IsHovering ? hoveringOpacity : 1.0;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            IsHovering = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            IsHovering = false;
        }
    }
}
