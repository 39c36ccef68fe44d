/*
 * A panel that gives every child an equal slot along Orientation, with Spacing between slots.
 * Measure passes the full available size to each child. The slot length is the largest desired
 * length along the axis, and the cross size is the largest desired cross size. Arrange ignores
 * individual desires. It splits the final length evenly after subtracting the gaps, and each child
 * gets the full cross size.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BrideVik
{
    public class ExtendedUniformStackPanel : Panel
    {
        #region Dependency Properties
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(nameof(Orientation),
                typeof(Orientation), typeof(ExtendedUniformStackPanel),
                new FrameworkPropertyMetadata(Orientation.Horizontal,
                    FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty SpacingProperty =
            DependencyProperty.Register(nameof(Spacing),
                typeof(double), typeof(ExtendedUniformStackPanel),
                new FrameworkPropertyMetadata(0.0,
                    FrameworkPropertyMetadataOptions.AffectsMeasure));
        #endregion
        #region Properties
        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public double Spacing
        {
            get => (double)GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }
        #endregion
        #region Methods
        protected override Size MeasureOverride(Size availableSize)
        {
            double maxWidth = 0;
            double maxHeight = 0;
            double totalWidth=0;
            double totalHeight=0;

            // count includes every child whatever its Visibility, so a Collapsed child still takes
            // an equal slot and a gap.
            int count = InternalChildren.Count;
            if (count == 0)
                return new Size(0, 0);

            foreach (UIElement child in InternalChildren)
            {
                if (child != null)
                {
                    child.Measure(availableSize);
                    Size desiredSize = child.DesiredSize;

                    if (Orientation == Orientation.Horizontal)
                    {
                        // In horizontal mode, maxWidth tracks the widest child, and totalHeight is
                        // reused to track the tallest.
                        maxWidth = Math.Max(maxWidth, desiredSize.Width);
                        totalHeight = Math.Max(totalHeight, desiredSize.Height);
                    }
                    else // Vertical
                    {
                        // In vertical mode the roles swap: maxHeight is the tallest child and
                        // totalWidth the widest.
                        maxHeight = Math.Max(maxHeight, desiredSize.Height);
                        totalWidth = Math.Max(totalWidth, desiredSize.Width);
                    }
                }
            }

            if (Orientation == Orientation.Horizontal)
            {
                // For example, 3 children with the widest at 50 and Spacing 10 give 50 × 3 + 10 ×
                // 2 = 170.
                totalWidth = maxWidth * count + Spacing * (count - 1);
                return new Size(totalWidth, totalHeight);
            }
            else
            {
                totalHeight = maxHeight * count + Spacing * (count - 1);
                return new Size(totalWidth, totalHeight);
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // offset moves forward by one slot plus Spacing for each non-null child.
            double offset = 0;
            int count = InternalChildren.Count;

            if (count == 0)
                return finalSize;

            foreach (UIElement child in InternalChildren)
            {
                if (child != null)
                {
                    if (Orientation == Orientation.Horizontal)
                    {
                        // The width is the same for every child. For example, width 200 with 3
                        // children and Spacing 10 gives (200 − 20) / 3 = 60, so the children sit
                        // at X 0, 70 and 140.
                        double childWidth = (finalSize.Width - Spacing * (count - 1)) / count;
                        child.Arrange(new Rect(offset, 0, childWidth, finalSize.Height));
                        offset += childWidth + Spacing;
                    }
                    else // Vertical
                    {
                        // This is the vertical counterpart: the height is split evenly after the
                        // gaps, and each child gets the full width.
                        double childHeight = (finalSize.Height - Spacing * (count - 1)) / count;
                        child.Arrange(new Rect(0, offset, finalSize.Width, childHeight));
                        offset += childHeight + Spacing;
                    }
                }
            }

            // finalSize is returned as given, since the slots always fill it exactly.
            return finalSize;
        }
        #endregion
    }

}
