/*
 * Shows one content element over a text box as an adorner. The content is registered as both
 * logical and visual child, measured with the adorner's constraint, and arranged one unit above
 * and left of the adorned element's origin. A size change of the text box forces a new measure.
 * Disconnect reverses the child registration, removes the size handler and disconnects the
 * content.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
namespace BrideVik
{
    public class TextBoxErrorAdorner : Adorner
    {
        private TextBoxErrorAdornerContent m_AdornerContent;

        public TextBoxErrorAdornerContent AdornerContent
        {
            get { return m_AdornerContent; }
        }

        public TextBoxErrorAdorner(TextBoxErrorAdornerContent adornerContent, TextBox textBox) : base(textBox)
        {
            m_AdornerContent = adornerContent;
            this.AddLogicalChild(m_AdornerContent);
            this.AddVisualChild(m_AdornerContent);
            
            // The text box keeps this handler, and so this adorner, until Disconnect removes it.
            textBox.SizeChanged += new SizeChangedEventHandler(textBox_SizeChanged);
        }

        public TextBox AdornedTextBox { get { return (TextBox)AdornedElement; } }
        
        public void Disconnect()
        {
            this.RemoveLogicalChild(m_AdornerContent);
            this.RemoveVisualChild(m_AdornerContent);
            AdornedTextBox.SizeChanged -= textBox_SizeChanged;
            m_AdornerContent.Disconnect();
        }

        #region Overrides

        protected override Size MeasureOverride(Size constraint)
        {
            m_AdornerContent.Measure(constraint);
            return m_AdornerContent.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            m_AdornerContent.Arrange(new Rect(-1.0, -1.0, m_AdornerContent.DesiredSize.Width, m_AdornerContent.DesiredSize.Height));
            // The full finalSize is still reported, whatever the content measured.
            return finalSize;
        }

        protected override int VisualChildrenCount
        {
            // There is exactly one child, so GetVisualChild returns it for any index.
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return m_AdornerContent;
        }

        protected override IEnumerator LogicalChildren
        {
            get { return (new ArrayList { m_AdornerContent }).GetEnumerator(); }
        }

        #endregion

        private void textBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            InvalidateMeasure();
        }
    }
}
