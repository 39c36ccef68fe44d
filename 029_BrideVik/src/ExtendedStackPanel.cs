/*
 * A StackPanel that puts a fixed Spacing gap between consecutive visible children. MeasureOverride
 * lets the base StackPanel measure the children, then adds (visible count − 1) × Spacing along the
 * stacking axis. ArrangeOverride does not call the base. It places each visible child itself,
 * right after the previous child's desired extent plus the gap. Children that are not Visible get
 * neither a slot nor a gap.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrideVik
{
    public class ExtendedStackPanel : StackPanel
    {
        #region Dependency Properties
        /// <summary>
        /// The metadata flags make a change invalidate this panel's measure and its parent's
        /// measure and arrange, so the recalculated gap total reaches the layout.
        /// </summary>
        public static readonly DependencyProperty SpacingProperty =
            DependencyProperty.Register(nameof(Spacing),
                typeof(double), typeof(ExtendedStackPanel),
                new FrameworkPropertyMetadata(0.0,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                    FrameworkPropertyMetadataOptions.AffectsParentArrange |
                    FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion
        #region Properties
        public ScrollViewer ScrollViewer { get; private set; }
        public double Spacing
        {
            get => (double)GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }

        #endregion
        #region Methods
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // The rectangle starts at the full arrange area and is moved along the axis for each
            // child. offsetValue holds the previous child's desired length along that axis.
            var rectangle = new Rect(arrangeSize);
            double offsetValue = 0;
            UIElementCollection children = InternalChildren;
            var first = true;
            foreach (UIElement child in children)
            {
                if ((child != null) && (child.Visibility == Visibility.Visible))
                {
                    if (Orientation == Orientation.Horizontal)
                    {
                        // For example, with widths 40 and 60 and Spacing 5, the first child gets X
                        // = 0 and the second gets X = 0 + 40 + 5 = 45.
                        rectangle.X = rectangle.X + (offsetValue + (first ? 0 : Spacing));
                        offsetValue = child.DesiredSize.Width;

                        rectangle.Width = offsetValue;
                        // Across the axis, the child gets the larger of the panel's height and its
                        // own desired height.
                        rectangle.Height = Math.Max(arrangeSize.Height, child.DesiredSize.Height);
                    }
                    else
                    {
                        rectangle.Y = rectangle.Y + (offsetValue + (first ? 0 : Spacing));
                        offsetValue = child.DesiredSize.Height;

                        rectangle.Height = offsetValue;
                        rectangle.Width = Math.Max(arrangeSize.Width, child.DesiredSize.Width);
                    }

                    child.Arrange(rectangle);
                    first = false;
                }
            }

            // The full arrangeSize is returned whatever total length the children used.
            return arrangeSize;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);

            // For example, 4 visible children with Spacing 8 add 24. With zero visible children,
            // Math.Max stops the count − 1 from going negative.
            double spacingWidth = Math.Max(0, InternalChildren.Cast<UIElement>().Count(a => a.Visibility == Visibility.Visible) - 1) * Spacing;

            if (Orientation == Orientation.Horizontal)
            {
                // An infinite base size is returned unchanged rather than adding spacing to it.
                if (!double.IsInfinity(size.Width))
                {
                    return new Size(size.Width + spacingWidth, size.Height);
                }
            }
            else
            {
                if (!double.IsInfinity(size.Height))
                {
                    return new Size(size.Width, size.Height + spacingWidth);
                }
            }

            return size;
        }
        #endregion
    }
}
