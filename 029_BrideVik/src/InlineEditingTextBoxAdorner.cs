/*
 * Draws a one-pixel black frame one pixel outside the adorned element on every side. It is never
 * hit-test visible, so clicks pass through to the element.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace BrideVik
{
    public class InlineEditingTextBoxAdorner : Adorner
    {
        public InlineEditingTextBoxAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
            SnapsToDevicePixels = true;
            UseLayoutRounding = false;
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }

        private Size ActualSize
        {
            get
            {
                // A zero width or height collapses the size to 0 by 0, giving a 2 by 2 frame at
                // the origin.
                if (ActualHeight == 0.0 || ActualWidth == 0.0)
                {
                    return new Size(0, 0);
                }
                return new Size(ActualWidth, ActualHeight);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var pen = new Pen(Brushes.Black, 1);
            pen.Freeze();
            // For a 100 by 20 element the rectangle starts at (-1,-1) and is 102 by 22.
            drawingContext.DrawRectangle(null, pen, new Rect(new Point(-1, -1), new Size(ActualSize.Width + 2, ActualSize.Height + 2)));
        }
    }
}
