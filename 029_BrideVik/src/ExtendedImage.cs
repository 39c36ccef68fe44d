/*
 * Shows a PNG bitmap or an SVG drawing inside a WPF panel that sizes itself to the image's
 * height/width ratio. An ExtendedImageSource holds either a frozen bitmap or an SVG document
 * parsed with Svg.Skia. When the source, flip or fill settings change, UpdateImage rebuilds the
 * panel's single child, which is a WPF Image or a Skia element. MeasureOverride and
 * ArrangeOverride then size that child from the stored ratio and default size. For SVG content,
 * the panel applies the inverse of its ancestors' combined horizontal scale as its own render
 * transform and arranges the child at the scaled size, so the Skia surface grows while the
 * on-screen size stays the same. While loaded, it rebuilds the SVG child whenever an ancestor
 * implementing IExtendedImageScalableParent raises ScaleChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SkiaSharp.Views.WPF;

namespace BrideVik
{
    /// <summary>
    ///     a control that represents a scalable image 
    ///     normal Images are not scalable (scalable in that sense = allways pixel perfect  )
    ///     vector images are scalable altough they have a different coordinate system which Image doesnt take into account
    /// </summary>
    public class ExtendedImage : Panel
    {
        #region public methods
        /// <summary>
        /// Stretches horizontally by default. Loaded and Unloaded pair up the ancestor
        /// subscriptions, so the handlers are removed when the control leaves the tree.
        /// </summary>
        public ExtendedImage()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch;
            Loaded += ExtendedImage_Loaded;
            Unloaded += ExtendedImage_Unloaded;
        }
        #endregion

        #region public properties

        public bool IsHorizontallyFlipped
        {
            // Backed by the dependency property registered under the name IsFlippedHorizontally.
            get { return (bool) GetValue(IsFlippedHorizontallyProperty); }
            set { SetValue(IsFlippedHorizontallyProperty, value); }
        }


        /// <summary>
        /// The child is rebuilt because UpdateImage writes the flip into the child's own render
        /// transform; measure and arrange are then invalidated so layout runs again with the new
        /// child.
        /// </summary>
        private static void IsFlippedHorizontallyPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var extendedImage = (ExtendedImage) d;
            extendedImage.UpdateImage();
            extendedImage.InvalidateMeasure();
            extendedImage.InvalidateArrange();
        }



        public bool IsVerticallyFlipped
        {
            get { return (bool) GetValue(IsVerticallyFlippedProperty); }
            set { SetValue(IsVerticallyFlippedProperty, value); }
        }


        private static void IsVerticallyFlippedPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var extendedImage = (ExtendedImage) d;
            extendedImage.UpdateImage();
            extendedImage.InvalidateMeasure();
            extendedImage.InvalidateArrange();
        }


        /// <summary>
        /// Read only in the Loaded handler and has no change callback, so changing it on a loaded
        /// control only takes effect at the next Loaded event.
        /// </summary>
        public bool ConsiderScalableParent
        {
            get { return (bool) GetValue(ConsiderScalableParentProperty); }
            set { SetValue(ConsiderScalableParentProperty, value); }
        }


        public ExtendedImageSource Source
        {
            get { return (ExtendedImageSource) GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }


        /// <summary>
        /// Besides rebuilding the child, this reapplies MaxWidth and MaxHeight from the new image
        /// size when IsMaxWidthHeightEnabled is on.
        /// </summary>
        private static void SourcePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var extendedSvgImage = (ExtendedImage) d;
            extendedSvgImage.UpdateImage();
            extendedSvgImage.UpdateMinMaxSize();
            extendedSvgImage.InvalidateMeasure();
            extendedSvgImage.InvalidateArrange();
        }




        public Color? PaintColor
        {
            get { return (Color?) GetValue(PaintColorProperty); }
            set { SetValue(PaintColorProperty, value); }
        }


        /// <summary>
        /// Only passes the new colour to an existing Skia child, which repaints itself; the child
        /// is not rebuilt.
        /// </summary>
        private static void PaintColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ExtendedImage) d).RedrawImage();
        }



        public bool IsFillEnabled
        {
            get { return (bool) GetValue(IsFillEnabledProperty); }
            set { SetValue(IsFillEnabledProperty, value); }
        }


        /// <summary>
        /// The child is rebuilt because fill mode is fixed when the child is created: Stretch.Fill
        /// versus Uniform for PNG, or a flag captured by the SVG paint handler.
        /// </summary>
        private static void IsFillEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var extendedImage = (ExtendedImage) d;
            extendedImage.UpdateImage();
            extendedImage.InvalidateMeasure();
            extendedImage.InvalidateArrange();
        }



        public bool IsMaxWidthHeightEnabled
        {
            get { return (bool) GetValue(IsMaxWidthHeightEnabledProperty); }
            set { SetValue(IsMaxWidthHeightEnabledProperty, value); }
        }



        /// <summary>
        /// Limits are written only while the flag is on and a source exists; turning it off leaves
        /// the last MaxWidth and MaxHeight in place.
        /// </summary>
        private static void IsElementAutoResizedPropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((ExtendedImage) d).UpdateMinMaxSize();
        }



        public static readonly DependencyProperty IsFlippedHorizontallyProperty = DependencyProperty.Register(
            "IsFlippedHorizontally", typeof(bool), typeof(ExtendedImage),
            new PropertyMetadata(false, IsFlippedHorizontallyPropertyChanged));

        public static readonly DependencyProperty IsVerticallyFlippedProperty = DependencyProperty.Register(
            "IsVerticallyFlipped", typeof(bool), typeof(ExtendedImage),
            new PropertyMetadata(false, IsVerticallyFlippedPropertyChanged));


        /// <summary>
        /// Defaults to true, so ancestor scale tracking is on unless it is switched off before the
        /// control loads.
        /// </summary>
        public static readonly DependencyProperty ConsiderScalableParentProperty = DependencyProperty.Register(
            "ConsiderScalableParent", typeof(bool), typeof(ExtendedImage), new PropertyMetadata(true));

        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source", typeof(ExtendedImageSource), typeof(ExtendedImage),
            new PropertyMetadata(null, SourcePropertyChangedCallback));

        public static readonly DependencyProperty PaintColorProperty = DependencyProperty.Register(
            "PaintColor", typeof(Color?), typeof(ExtendedImage), new PropertyMetadata(null, PaintColorChanged));

        public static readonly DependencyProperty IsFillEnabledProperty = DependencyProperty.Register(
            "IsFillEnabled", typeof(bool), typeof(ExtendedImage),
            new PropertyMetadata(false, IsFillEnabledPropertyChanged));

        public static readonly DependencyProperty IsMaxWidthHeightEnabledProperty = DependencyProperty.Register(
            "IsMaxWidthHeightEnabled", typeof(bool), typeof(ExtendedImage),
            new PropertyMetadata(false, IsElementAutoResizedPropertyChangedCallback));

        #endregion

        #region private methods

        /// <summary>
        /// Recomputes the render transform now that Parent is set. It unsubscribes before
        /// subscribing again, so a control that is loaded repeatedly does not collect duplicate
        /// ScaleChanged handlers.
        /// </summary>
        private void ExtendedImage_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateRenderTransform();
            if (ConsiderScalableParent)
            {
                UnadviseFromScalableParents();
                AdviseOnScalableParents();
            }
        }

        private void ExtendedImage_Unloaded(object sender, RoutedEventArgs e)
        {
            UnadviseFromScalableParents();
        }

        /// <summary>
        /// Only an SVG child gets a non-identity transform: the inverse of the ancestors' combined
        /// X scale, applied to both axes. Example: inside an ancestor scaled by 2, ArrangeOverride
        /// arranges the child at 200x100 for a 100x50 slot, and this control is drawn at 0.5, so it
        /// shows as 100x50 again. PNG children and an empty panel get a plain 1,1 scale.
        /// </summary>
        private void UpdateRenderTransform()
        {
            if (m_CurrentImage != null)
            {
                if (Source?.ImageFormatType == ExtendedImageFormatType.Svg)
                {
                    var totalScaleX = GetTotalScaleX(Parent as FrameworkElement, 1);
                    // Scales within 1e-8 of 1 count as 1, so tiny rounding differences do not
                    // produce a near-identity transform.
                    if (Math.Abs(totalScaleX - 1) > 0.00000001)
                    {
                        RenderTransform = new ScaleTransform(1/totalScaleX, 1/totalScaleX, 0, 0);
                    }
                    else
                    {
                        RenderTransform = new ScaleTransform(1, 1);
                    }
                }
                else
                {
                    RenderTransform = new ScaleTransform(1, 1);
                }
            }
            else
            {
                RenderTransform = new ScaleTransform(1, 1);
            }
        }


        /// <summary>
        /// Only SVG children are rebuilt. UpdateImage ends in UpdateRenderTransform, which picks up
        /// the new ancestor scale.
        /// </summary>
        private void ScalableParent_ScaleChanged(object sender, EventArgs e)
        {
            if (m_CurrentImage != null)
            {
                if (Source?.ImageFormatType == ExtendedImageFormatType.Svg)
                {
                    UpdateImage();
                }
            }
        }


        protected override Size MeasureOverride(Size constraint)
        {
            // An empty panel, whether it has no source or failed to build an image, asks for no
            // space.
            if (InternalChildren.Count == 0)
            {
                return new Size(0, 0);
            }

            // ignore constraint and return default size if the dimensions of the box are unconstrained
            if (double.IsPositiveInfinity(constraint.Width) && double.IsPositiveInfinity(constraint.Height))
            {
                // The default size is the source's ImageSize, stored by CreateImage: pixel size
                // for PNG, or the picture's cull rectangle for SVG.
                InternalChildren[0]?.Measure(m_DefaultSize);
                return m_DefaultSize;
            }

            // The width and height requests are worked out separately from the same constraint and
            // the ratio stored by CreateImage. Any invalid result becomes 0 before the child is
            // measured.
            var requestWidth = CalculateRequestWidth(constraint);
            var requestHeight = CalculateRequestHeight(constraint);

            requestWidth = GetValidatedExtent(requestWidth);
            requestHeight = GetValidatedExtent(requestHeight);
            InternalChildren[0]?.Measure(new Size(requestWidth, requestHeight));
            return new Size(requestWidth, requestHeight);
        }

        /// <summary>
        /// Measure must return a finite, non-negative size, so NaN, infinities and negatives become
        /// 0. Example: an image with zero width has an infinite ratio; width-only constraint 200
        /// then gives a height of 200 times infinity, which is returned as 0.
        /// </summary>
        private double GetValidatedExtent(double extent)
        {
            if (double.IsNegativeInfinity(extent) || double.IsPositiveInfinity(extent) || double.IsNaN(extent) ||
                extent < 0)
            {
                return 0;
            }
            return extent;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (InternalChildren.Count == 1)
            {
                // Bounds under one unit on either axis skip arranging the child and report an
                // empty size.
                if (arrangeBounds.Width < 1 || arrangeBounds.Height < 1)
                {
                    return new Size(0, 0);
                }
                try
                {
                    // totalScale stays 1 for PNG. For SVG, the child's rectangle is enlarged by
                    // the ancestors' X scale, which the inverse render transform from
                    // UpdateRenderTransform shrinks back to arrangeBounds.
                    double totalScale = 1;
                    if (m_CurrentImage != null)
                    {
                        if (Source?.ImageFormatType == ExtendedImageFormatType.Svg)
                        {
                            totalScale = GetTotalScaleX(Parent as FrameworkElement, 1);
                        }
                    }
                    var ghostRect = new Rect(new Point(0, 0), new Size(arrangeBounds.Width * totalScale, arrangeBounds.Height * totalScale));
                    ((FrameworkElement) InternalChildren[0])?.Arrange(ghostRect);
                }
                catch (Exception)
                {
                    // nicht schön, aber akzeptabel
                }
            }

            // The full bounds are also reported when there is no child, or more than one.
            return arrangeBounds;
        }

        /// <summary>
        /// With both axes bounded and fill off, this fits the image's height/width ratio inside the
        /// box. Example: box 200x100 with ratio 0.75 gives ratioWidth 200 and ratioHeight 133.3.
        /// Height is the limiting side, so width becomes 100/0.75 = 133.3, and
        /// CalculateRequestHeight returns 100.
        /// </summary>
        private double CalculateRequestWidth(Size constraint)
        {
            if (!double.IsPositiveInfinity(constraint.Width) && !double.IsPositiveInfinity(constraint.Height))
            {
                // A bounded side that is zero or negative makes this axis 0.
                if (constraint.Width <= 0)
                {
                    return 0;
                }
                if (constraint.Height <= 0)
                {
                    return 0;
                }
                if (IsFillEnabled)
                {
                    return constraint.Width;
                }
                // totalScale is fixed at 1 here, so totalRatio equals m_CurrentRatio. The test
                // therefore compares the width with the height divided by the ratio.
                var totalScale = 1.0;
                var totalRatio = m_CurrentRatio*totalScale;
                var ratioWidth = constraint.Width/totalScale;
                var ratioHeight = constraint.Height/totalRatio;
                // If Height is too big, we can only return the correct
                // absolute width if we recalculate the max width over
                // totalRatio not m_CurrentRatio.
                if (ratioWidth < ratioHeight)
                {
                    return constraint.Width;
                }
                return constraint.Height*(totalScale/totalRatio);
            }
            // With only the width bounded, the full width is taken. With only the height bounded,
            // width is height divided by ratio; for example, height 90 and ratio 0.5 give 180.
            if (!double.IsPositiveInfinity(constraint.Width))
            {
                return constraint.Width;
            }
            return constraint.Height/m_CurrentRatio;
        }

        /// <summary>
        /// Mirrors CalculateRequestWidth. It returns the bounded height when height limits the fit,
        /// otherwise width times ratio, so both methods agree on one fitted rectangle.
        /// </summary>
        private double CalculateRequestHeight(Size constraint)
        {
            if (!double.IsPositiveInfinity(constraint.Width) && !double.IsPositiveInfinity(constraint.Height))
            {
                if (constraint.Width <= 0)
                {
                    return 0;
                }
                if (constraint.Height <= 0)
                {
                    return 0;
                }
                if (IsFillEnabled)
                {
                    return constraint.Height;
                }
                var totalScale = 1.0;
                var totalRatio = m_CurrentRatio*totalScale;
                var ratioWidth = constraint.Width/totalScale;
                var ratioHeight = constraint.Height/totalRatio;
                // If Width is too big, we can only return the correct absolute width if we recalculate
                // the max height over totalRatio not m_CurrentRatio.
                if (ratioHeight < ratioWidth)
                {
                    return constraint.Height;
                }
                return constraint.Width*(totalRatio/totalScale);
            }
            // With only the width bounded, height is width times ratio; for example, width 200 and
            // ratio 0.5 give 100.
            if (!double.IsPositiveInfinity(constraint.Height))
            {
                return constraint.Height;
            }
            return constraint.Width*m_CurrentRatio;
        }

        /// <summary>
        /// Drops the old child and builds a new one from Source with the current flip, fill and
        /// colour. If building fails, the panel stays empty, while m_CurrentRatio and m_DefaultSize
        /// keep the last successful values.
        /// </summary>
        private void UpdateImage()
        {
            if (m_CurrentImage != null)
            {
                m_CurrentImage = null;
                InternalChildren.Clear();
            }

            var newImage = CreateImage(Source);

            if (newImage != null)
            {
                Transform renderTransform = Transform.Identity;
                var renderTransformOrigin = new Point(0, 0);
                // The flip goes on the child because this panel's own RenderTransform is set by
                // UpdateRenderTransform. The centre origin (0.5, 0.5) mirrors the image in place
                // instead of around its top-left corner.
                if (IsHorizontallyFlipped || IsVerticallyFlipped)
                {
                    renderTransform = new ScaleTransform(
                        IsHorizontallyFlipped == true ? -1 : 1,
                        IsVerticallyFlipped == true ? -1 : 1);

                    renderTransformOrigin = new Point(0.5d, 0.5d);
                }
                newImage.RenderTransform = renderTransform;
                newImage.RenderTransformOrigin = renderTransformOrigin;
                InternalChildren.Add(newImage);
            }

            // Runs last so the inverse scale reflects whether the new child is SVG or the panel is
            // now empty.
            UpdateRenderTransform();
        }

        /// <summary>
        /// Reads ratio and size first but stores them, together with m_CurrentImage, only when a
        /// child was built. A format value that is neither Png nor Svg gives null.
        /// </summary>
        private FrameworkElement CreateImage(ExtendedImageSource source)
        {
            FrameworkElement image = null;

            if (source == null)
            {
                return null;
            }

            var ratio = source.ImageRatio;
            var defaultSize = source.ImageSize;

            if (source.ImageFormatType == ExtendedImageFormatType.Png)
            {
                CreatePngImage(source, IsFillEnabled, out Image imageResult);

                image = imageResult;
            }

            if (source.ImageFormatType == ExtendedImageFormatType.Svg)
            {
                CreateSvgImage(source, PaintColor, IsFillEnabled, out FrameworkElement imageResult);

                image = imageResult;
            }

            if (image == null)
            {
                return null;
            }
            m_CurrentRatio = ratio;
            m_DefaultSize = defaultSize;
            image.HorizontalAlignment = HorizontalAlignment.Stretch;
            m_CurrentImage = image;
            

            return image;
        }

        /// <summary>
        /// A failure is traced and leaves image null, which CreateImage treats as having no child.
        /// </summary>
        private static void CreatePngImage(ExtendedImageSource source, bool isFillEnabled, out Image image)
        {
            image = null;

            try
            {
                if (source?.BitmapSource != null)
                {
                    image = new Image();

                    if (isFillEnabled)
                    {
                        image.Stretch = Stretch.Fill;
                    }
                    else
                    {
                        image.Stretch = Stretch.Uniform;
                    }

                    var bitmapImage = source.BitmapSource;

                    image.Source = bitmapImage;
                }
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
            }
        }

        /// <summary>
        /// The paint handler captures the picture and the fill flag. It reads the colour from the
        /// element at paint time, so RedrawImage can change the tint without a rebuild. A load
        /// failure is traced and gives a null element.
        /// </summary>
        private static void CreateSvgImage(ExtendedImageSource source, Color? currentPaintColor, bool isFillEnabled, out FrameworkElement image)
        {
            image = null;

            try
            {
                if (source?.SvgSource != null)
                {
                    // The cast holds because SvgSource returns the Svg.Skia document only for SVG
                    // sources.
                    var svg = (Svg.Skia.SKSvg) source.SvgSource;

            
                    var picture = svg.Picture;


                    var localPaintColor = currentPaintColor;

                    var frameworkElement = new MySKElement
                    {
                        PaintColor = localPaintColor,
                        Focusable = false
                    };
                    frameworkElement.PaintSurface += (o, a) =>
                                                     {
                                                         // Cleared on every paint, so an earlier frame never
                                                         // shows behind a smaller or tinted drawing.
                                                         a.Surface.Canvas.Clear();

                                                         if (picture != null)
                                                         {
                                                             try
                                                             {
                                                                 // In fill mode, each axis is stretched on its own.
                                                                 // Otherwise AspectFit picks the largest size with
                                                                 // the picture's proportions inside the surface, and
                                                                 // one uniform factor is applied. Example: a 300x300
                                                                 // surface and a 100x50 picture fit to 300x150,
                                                                 // giving scale 3. Only scaling is applied, so
                                                                 // drawing starts at the surface's top-left corner.
                                                                 if (isFillEnabled)
                                                                 {
                                                                     a.Surface.Canvas.Scale(a.Info.Rect.Width/picture.CullRect.Width,
                                                                         a.Info.Rect.Height/picture.CullRect.Height);
                                                                 }
                                                                 else
                                                                 {
                                                                     var currentSize =
                                                                         a.Info.Rect.AspectFit(picture.CullRect.Size.ToSizeI());

                                                                     a.Surface.Canvas.Scale(currentSize.Width/picture.CullRect.Width);
                                                                 }

                                                                 // The SrcIn blend keeps the picture's alpha and
                                                                 // replaces every colour with the paint colour,
                                                                 // giving a single-colour silhouette.
                                                                 if (frameworkElement.PaintColor != null)
                                                                 {
                                                                     using (var skPaint = new SkiaSharp.SKPaint())
                                                                     {
                                                                         var skColor = frameworkElement.PaintColor.Value.ToSKColor();

                                                                         skPaint.ColorFilter = SkiaSharp.SKColorFilter.CreateBlendMode(
                                                                             skColor,
                                                                             SkiaSharp.SKBlendMode.SrcIn);


                                                                         a.Surface.Canvas.DrawPicture(picture, skPaint);
                                                                     }
                                                                 }
                                                                 else
                                                                 {
                                                                     a.Surface.Canvas.DrawPicture(picture);
                                                                 }
                                                             }
                                                             catch (Exception ex)
                                                             {
                                                                 // Drawing errors are traced so they do not propagate
                                                                 // out of the paint event.
                                                                 AppTracer.WriteLine(ex);
                                                             }
                                                         }
                                                     };

                    image = frameworkElement;
                }
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
            }
        }

        /// <summary>Augments the specified relative size with the layout transform and render transform scales of the specified child visual.</summary>
        private static double GetTotalScaleX(DependencyObject element, double currentScale)
        {
            // Parent is null before the control is in a tree, so the total is then 1.
            if (element == null)
            {
                return 1;
            }

            var frameworkElement = element as FrameworkElement;
            var scaleX = 1.0;
            if ((frameworkElement != null) && !(frameworkElement.RenderTransform is RotateTransform))
            {
                scaleX = (frameworkElement.RenderTransform.Value.M11)*(frameworkElement.LayoutTransform.Value.M11);
            }


            var totalScale = scaleX*currentScale;


            var parent = VisualTreeHelper.GetParent(element);
            if (parent == null)
            {
                parent = frameworkElement?.Parent;
            }

            if (parent != null)
            {
                return GetTotalScaleX(parent, totalScale);
            }


            return totalScale;
        }

        /// <summary>
        /// Subscribes to every ancestor implementing IExtendedImageScalableParent, using the same
        /// visual-then-logical walk as GetTotalScaleX. The list is kept so
        /// UnadviseFromScalableParents can detach from exactly those ancestors.
        /// </summary>
        private void AdviseOnScalableParents()
        {
            m_ScalableParents = new List<IExtendedImageScalableParent>();
            DependencyObject parent = Parent as FrameworkElement;
            while (parent != null)
            {
                var scalableParent = parent as IExtendedImageScalableParent;
                if (scalableParent != null)
                {
                    scalableParent.ScaleChanged += ScalableParent_ScaleChanged;
                    m_ScalableParents.Add(scalableParent);
                }
                var old = parent;
                parent = VisualTreeHelper.GetParent(parent);
                if (parent == null)
                {
                    parent = (old as FrameworkElement)?.Parent;
                }
            }
        }

        /// <summary>
        /// Does nothing when no subscription exists. Setting the list to null makes a second call a
        /// no-op.
        /// </summary>
        private void UnadviseFromScalableParents()
        {
            if (m_ScalableParents != null)
            {
                foreach (var parent in m_ScalableParents)
                {
                    parent.ScaleChanged -= ScalableParent_ScaleChanged;
                }
            }
            m_ScalableParents = null;
        }


        private void RedrawImage()
        {
            // A PNG child is not a MySKElement, so the cast gives null and the colour is ignored.
            var newImage = m_CurrentImage as MySKElement;
            if (newImage != null)
            {
                newImage.PaintColor = PaintColor;
            }
        }

        private void UpdateMinMaxSize()
        {
            if (IsMaxWidthHeightEnabled && Source != null)
            {
                MaxWidth = Source.ImageSize.Width;
                MaxHeight = Source.ImageSize.Height;
            }
        }

        #endregion

        /// <summary>
        /// The single child in InternalChildren, or null when the panel is empty.
        /// </summary>
        private FrameworkElement m_CurrentImage;
        /// <summary>
        /// Height divided by width of the source behind the current child; used by both request
        /// calculations.
        /// </summary>
        private double m_CurrentRatio;
        /// <summary>
        /// Size reported, and used to measure the child, when both measure axes are unbounded.
        /// </summary>
        private Size m_DefaultSize;
        /// <summary>
        /// Ancestors currently subscribed to; null while there are no subscriptions.
        /// </summary>
        private List<IExtendedImageScalableParent> m_ScalableParents;


        /// <summary>
        /// Skia element whose PaintColor setter forces a repaint, so the paint handler from
        /// CreateSvgImage redraws with the new tint.
        /// </summary>
        public sealed class MySKElement : SkiaSharp.Views.WPF.SKElement
        {
            public MySKElement()
            {
            }


            private Color? m_PaintColor;

            public Color? PaintColor
            {
                get { return m_PaintColor; }
                set
                {
                    m_PaintColor = value;
                    InvalidateVisual();
                }
            }


            protected override void OnRender(DrawingContext drawingContext)
            {
                try
                {
                    // Without a PresentationSource the element is not connected to a presentation
                    // surface, so rendering is skipped. Exceptions from the base rendering are
                    // swallowed.
                    var isInDesignMode = PresentationSource.FromVisual(this) == null;
                    if (isInDesignMode)
                    {
                        return;
                    }
                    base.OnRender(drawingContext);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    ///     just a helper class to avoid the bug with a star width of bigger than 10000 ..
    /// </summary>
    public class ExtendedImageRelativeWidthContainer : Grid
    {
        /// <summary>
        /// The image's share of the width in percent. Values at or below 0, or at or above 100,
        /// give the image the whole width.
        /// </summary>
        public static readonly DependencyProperty RelativeWidthInPercentageProperty = DependencyProperty.Register(
            "RelativeWidthInPercentage", typeof(double), typeof(ExtendedImageRelativeWidthContainer),
            new PropertyMetadata(100.0, PropertyChangedCallback));

        public static readonly DependencyProperty ImageHorizontalAlignmentProperty = DependencyProperty.Register(
            "ImageHorizontalAlignment", typeof(HorizontalAlignment), typeof(ExtendedImageRelativeWidthContainer),
            new PropertyMetadata(HorizontalAlignment.Left, PropertyChangedCallback));


        public double RelativeWidthInPercentage
        {
            get { return (double) GetValue(RelativeWidthInPercentageProperty); }
            set { SetValue(RelativeWidthInPercentageProperty, value); }
        }


        public HorizontalAlignment ImageHorizontalAlignment
        {
            get { return (HorizontalAlignment) GetValue(ImageHorizontalAlignmentProperty); }
            set { SetValue(ImageHorizontalAlignmentProperty, value); }
        }

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ExtendedImageRelativeWidthContainer) d).CreateGridDefinition();
        }




        public ExtendedImageRelativeWidthContainer()
        {
            // Clips the image to the grid, so content in a narrow column does not draw outside the
            // container.
            ClipToBounds = true;
        }



        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }





        /// <summary>
        /// Columns are re-placed whenever children change, because placement depends on there being
        /// exactly one child.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            CreateGridDefinition();
        }


        /// <summary>
        /// Rebuilds rows and columns from scratch on every property or child change. Star widths
        /// are percentages, so the columns add up to 100. Example: 30 with Center gives columns
        /// 35*, 30*, 35*, and the image goes into column 1.
        /// </summary>
        private void CreateGridDefinition()
        {
            ColumnDefinitions.Clear();
            RowDefinitions.Clear();

            if (RelativeWidthInPercentage <= 0.0 ||
                RelativeWidthInPercentage >= 100.0)
            {
                // Only the first child is placed, and only when there is exactly one child.
                if (HasImage())
                {
                    ColumnDefinitions.Add(new ColumnDefinition
                                          {
                                              Width = new GridLength(1, GridUnitType.Star)
                                          });
                    RowDefinitions.Add(new RowDefinition
                                       {
                                           Height = new GridLength(1, GridUnitType.Star)
                                       });

                    SetColumn(Children[0], 0);
                }

                return;
            }
            RowDefinitions.Add(new RowDefinition
                               {
                                   Height = new GridLength(1, GridUnitType.Star)
                               });

            int insertPosition;

            switch (ImageHorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    CreateColumnDefinition(RelativeWidthInPercentage);
                    CreateColumnDefinition(100.0 - RelativeWidthInPercentage);
                    insertPosition = 0;
                    break;
                case HorizontalAlignment.Center:
                    CreateColumnDefinition((100.0 - RelativeWidthInPercentage)/2.0);
                    CreateColumnDefinition(RelativeWidthInPercentage);
                    CreateColumnDefinition((100.0 - RelativeWidthInPercentage)/2.0);
                    insertPosition = 1;
                    break;
                case HorizontalAlignment.Right:
                    CreateColumnDefinition(100.0 - RelativeWidthInPercentage);
                    CreateColumnDefinition(RelativeWidthInPercentage);
                    insertPosition = 1;
                    break;
                default:
                    // HorizontalAlignment.Stretch has no layout here and throws.
                    throw new ArgumentOutOfRangeException();
            }
            if (HasImage())
            {
                SetColumn(Children[0], insertPosition);
            }
        }


        private void CreateColumnDefinition(double starWidth)
        {
            ColumnDefinitions.Add(new ColumnDefinition
                                  {
                                      Width = new GridLength(starWidth, GridUnitType.Star)
                                  });
        }


        private bool HasImage()
        {
            return Children.Count == 1;
        }
    }

    /// <summary>
    /// Holds either a frozen WPF bitmap or an Svg.Skia document. ImageFormatType decides which of
    /// SvgSource and BitmapSource returns a value.
    /// </summary>
    public class ExtendedImageSource : IImageSource
    {
        private readonly Svg.Skia.SKSvg m_SvgSource;
        private readonly System.Windows.Media.Imaging.BitmapSource m_BitmapSource;

        public string ImageId { get; set; }

        public bool IsValid { get; }



        public ExtendedImageFormatType ImageFormatType { get; }


        /// <summary>
        /// Only the stream constructor sets IsValid, so here it keeps its default of false.
        /// </summary>
        public ExtendedImageSource(System.Windows.Media.Imaging.BitmapSource bitmapSource)
        {
            m_BitmapSource = bitmapSource ?? throw new ArgumentNullException(nameof(bitmapSource));

            ImageFormatType = ExtendedImageFormatType.Png;
        }


        /// <summary>
        /// For SVG, the stream is rewound and parsed; a parse failure is traced and leaves IsValid
        /// false with no document. For PNG, a decode failure throws to the caller. OnLoad reads the
        /// whole bitmap now and Freeze makes it immutable, so the stream can be disposed once the
        /// constructor returns.
        /// </summary>
        public ExtendedImageSource(System.IO.Stream stream, ExtendedImageFormatType formatType)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            IsValid = true;




            if (formatType == ExtendedImageFormatType.Svg)
            {
                try
                {
                    var svgSource = new Svg.Skia.SKSvg();
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    svgSource.Load(stream);
                    m_SvgSource = svgSource;
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
               
                    IsValid = false;
                }

                ImageFormatType = formatType;
            }






            if (formatType == ExtendedImageFormatType.Png)
            {
                m_BitmapSource = System.Windows.Media.Imaging.BitmapFrame.Create(stream, System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache,
                    System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);

                m_BitmapSource.Freeze();
            }

            ImageFormatType = formatType;
        }



        /// <summary>
        /// Typed as object; callers cast it to Svg.Skia.SKSvg, as CreateSvgImage does.
        /// </summary>
        public object SvgSource
        {
            get
            {
                if (ImageFormatType != ExtendedImageFormatType.Svg)
                {
                    return null;
                }
                return m_SvgSource;
            }
        }



        public System.Windows.Media.Imaging.BitmapSource BitmapSource
        {
            get
            {
                if (ImageFormatType != ExtendedImageFormatType.Png)
                {
                    return null;
                }

                return m_BitmapSource;
            }
        }




        /// <summary>
        ///     retrieve the ratio of the image (height divided by width)
        /// </summary>
        public double ImageRatio
        {
            get
            {
                // Example: a 200x100 bitmap gives 0.5, and the 1x1 fallback gives 1.
                var size = ImageSize;
                return size.Height/size.Width;
            }
        }


        /// <summary>
        ///     depending on the image type, this gives back the defined (real) size of the image
        ///     all rendering is allways scalable, but (of course) everything is blury if you scale too high (or too small)
        /// </summary>
        public Size ImageSize
        {
            get
            {
                if (ImageFormatType == ExtendedImageFormatType.Png)
                {
                    if (m_BitmapSource != null)
                    {
                        return new Size(m_BitmapSource.PixelWidth, m_BitmapSource.PixelHeight);
                    }
                }
                // For SVG, this is the parsed picture's cull rectangle. When no bitmap or picture
                // is available, the size falls back to 1x1, so the ratio stays finite.
                if (m_SvgSource?.Picture != null)
                {
                    return new Size(m_SvgSource.Picture.CullRect.Width, m_SvgSource.Picture.CullRect.Height);
                }
                return new Size(1.0, 1.0);
            }
        }

        /// <summary>
        /// Every format other than Png maps to the interface's Svg value.
        /// </summary>
        ApplicationServer.Interfaces.ImageFormatType IImageSource.ImageFormatType
        {
            get
            {
                return ImageFormatType == ExtendedImageFormatType.Png
                    ? ApplicationServer.Interfaces.ImageFormatType.Png
                    : ApplicationServer.Interfaces.ImageFormatType.Svg;
            }
        }
    }

    public static class ExtendedImageUtilities
    {
        /// <summary>
        /// Returns null for null or empty text. Invalid base64 throws from
        /// Convert.FromBase64String. Disposing the stream on return leaves the source usable,
        /// because the bitmap is fully loaded in the constructor.
        /// </summary>
        public static ExtendedImageSource CreateBitmapImage(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }
            using (var stream = new System.IO.MemoryStream(Convert.FromBase64String(data)))
            {
                return new ExtendedImageSource(stream, ExtendedImageFormatType.Png);
            }
        }

        public static ExtendedImageSource CreateSvgImage(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }

            // The SVG is parsed inside the constructor, so disposing the stream afterwards leaves
            // the document intact.
            using (var stream = new System.IO.MemoryStream(Convert.FromBase64String(data)))
            {
                return new ExtendedImageSource(stream, ExtendedImageFormatType.Svg);
            }
        }

        /// <summary>
        /// Returns true only when the SVG parsed. A parse error is caught inside the constructor
        /// and shows up as a null SvgSource; a null stream throws, which is caught here and traced.
        /// </summary>
        public static bool IsSvgImageValid(System.IO.Stream stream)
        {
            try
            {
                var extendedSvgImage = new ExtendedImageSource(stream, ExtendedImageFormatType.Svg);

                return extendedSvgImage.SvgSource != null;
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            return false;
        }
    }
}
