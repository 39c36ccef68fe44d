/*
 * Extends a group box with an InfoIcon pinned to the top-right of the template's PART_OuterGrid
 * and with optional scrolling of its content. Setting tooltip text promotes an InfoIconType of
 * None to Info; a type change loads a bundled image into InfoIconImage, and changes to the image,
 * extent or margin rebuild the icon. When the icon's tooltip is about to open, the group box sets
 * the icon's width limit, raises ToolTipTextRequest so listeners can update InfoIconToolTipText,
 * and then passes the text to the icon. Template-dependent work can only proceed once
 * OnApplyTemplate has run.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BrideVik
{
    public class InfoIconGroupBox : ExtendedGroupBox
    {
        public InfoIconGroupBox()
        {
        }

        /// <summary>
        /// Registers all dependency properties and fixes the two static margins; the callbacks it
        /// wires are the static methods further down.
        /// </summary>
        static InfoIconGroupBox()
        {
            DefaultTopMarginWithinViewPanel = new Thickness(0,12,0,0);
            DefaultLeftMarginWithinViewPanel = new Thickness(6, 0, 0, 0);
            ScrollViewerModeProperty = DependencyProperty.Register("ScrollViewerMode", typeof(ScrollViewerMode), typeof(InfoIconGroupBox), new PropertyMetadata(ScrollViewerMode.None, ScrollViewerModePropertyChangedCallback));
            // Image, extent and margin share PropertyChangedCallback, so any of them rebuilds the
            // icon through ResetInfoIcon.
            InfoIconImageProperty = DependencyProperty.Register("InfoIconImage", typeof(ImageSource), typeof(InfoIconGroupBox), new PropertyMetadata(null,PropertyChangedCallback));
            InfoIconExtentProperty = DependencyProperty.Register("InfoIconExtent", typeof(double), typeof(InfoIconGroupBox), new PropertyMetadata((double) 16, PropertyChangedCallback));
            InfoIconMarginProperty = DependencyProperty.Register("InfoIconMargin", typeof(Thickness), typeof(InfoIconGroupBox), new PropertyMetadata(new Thickness(0,2,7,0), PropertyChangedCallback));
            InfoIconToolTipTextProperty = DependencyProperty.Register("InfoIconToolTipText", typeof(string), typeof(InfoIconGroupBox), new PropertyMetadata(null, InfoIconToolTipTextPropertyChangedCallback));
            // Has no callback; it is read only when a tooltip opens, and its 400 default replaces
            // InfoIcon's own 300.
            InfoIconMaxToolTipWidthProperty = DependencyProperty.Register("InfoIconMaxToolTipWidth", typeof(double), typeof(InfoIconGroupBox), new PropertyMetadata((double) 400));
            // Every change calls Reset, which maps the type to an image; a change to None reaches
            // its default branch and throws ArgumentOutOfRangeException.
            InfoIconTypeProperty = DependencyProperty.Register("InfoIconType", typeof(SectionInfoIconType), typeof(InfoIconGroupBox), new PropertyMetadata(SectionInfoIconType.None, IconTypePropertyChangedCallback));
            // Makes WPF look up the default style keyed by this type instead of the base type's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InfoIconGroupBox), new FrameworkPropertyMetadata(typeof(InfoIconGroupBox)));
            BorderBrushProperty.OverrideMetadata(typeof(InfoIconGroupBox), new FrameworkPropertyMetadata(Styles.Theme.CommonBorderBrush));
        }

        /// <summary>
        /// Set once in the static constructor and read-only afterwards.
        /// </summary>
        public static Thickness DefaultTopMarginWithinViewPanel
        {
            get;
        }

        public static Thickness DefaultLeftMarginWithinViewPanel
        {
            get;
        }

        /// <summary>
        /// Raised each time the icon's tooltip is about to open, before the text is copied, so
        /// handlers can set InfoIconToolTipText at that moment.
        /// </summary>
        public event EventHandler ToolTipTextRequest;

        public ScrollViewerMode ScrollViewerMode
        {
            get { return (ScrollViewerMode) GetValue(ScrollViewerModeProperty); }
            set { SetValue(ScrollViewerModeProperty, value); }
        }

        private static void ScrollViewerModePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InfoIconGroupBox) d).ManageScrollViewer();
        }

        public static readonly DependencyProperty ScrollViewerModeProperty;

        public ImageSource InfoIconImage
        {
            get { return (ImageSource) GetValue(InfoIconImageProperty); }
            set { SetValue(InfoIconImageProperty, value); }
        }

        public static readonly DependencyProperty InfoIconImageProperty;

        public double InfoIconExtent
        {
            get { return (double) GetValue(InfoIconExtentProperty); }
            set { SetValue(InfoIconExtentProperty, value); }
        }

        public static readonly DependencyProperty InfoIconExtentProperty;

        public Thickness InfoIconMargin
        {
            get { return (Thickness) GetValue(InfoIconMarginProperty); }
            set { SetValue(InfoIconMarginProperty, value); }
        }

        public static readonly DependencyProperty InfoIconMarginProperty;

        public string InfoIconToolTipText
        {
            get { return (string) GetValue(InfoIconToolTipTextProperty); }
            set { SetValue(InfoIconToolTipTextProperty, value); }
        }

        private static void InfoIconToolTipTextPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InfoIconGroupBox) d).OnInfoIconToolTipChanged();
        }

        public static readonly DependencyProperty InfoIconToolTipTextProperty;

        public double InfoIconMaxToolTipWidth
        {
            get { return (double) GetValue(InfoIconMaxToolTipWidthProperty); }
            set { SetValue(InfoIconMaxToolTipWidthProperty, value); }
        }

        public static readonly DependencyProperty InfoIconMaxToolTipWidthProperty;

        public SectionInfoIconType InfoIconType
        {
            get { return (SectionInfoIconType) GetValue(InfoIconTypeProperty); }
            set { SetValue(InfoIconTypeProperty, value); }
        }

        private static void IconTypePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InfoIconGroupBox) d).Reset();
        }

        public static readonly DependencyProperty InfoIconTypeProperty;

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InfoIconGroupBox) d).ResetInfoIcon();
        }

        /// <summary>
        /// ManageScrollViewer does nothing until this is true, because the template parts do not
        /// exist before the template is applied.
        /// </summary>
        private bool m_IsTemplateApplied;
        /// <summary>
        /// Set once any non-None mode has been handled, so a later switch back to None still runs
        /// and can unwrap the content; while it stays false and the mode is None, no search is
        /// made.
        /// </summary>
        private bool m_IsScrollViewerModeDirty;

        /// <summary>
        /// The flag is set before ManageScrollViewer runs, and ResetInfoIcon then creates an icon
        /// from an image assigned before the template existed.
        /// </summary>
        public override void OnApplyTemplate()
        {
            m_IsTemplateApplied = true;
            base.OnApplyTemplate();
            ManageScrollViewer();
            ResetInfoIcon();
        }

        /// <summary>
        /// Stops without creating an icon when there is no image or the template has no
        /// PART_OuterGrid, which covers every call made before the template is applied.
        /// </summary>
        private void ResetInfoIcon()
        {
            if (InfoIconImage == null)
            {
                return;
            }

            Grid outerGrid = (Grid)GetTemplateChild("PART_OuterGrid");
            if (outerGrid == null)
            {
                return;
            }

            // The old icon is taken out of its parent Grid and unhooked, so it no longer calls
            // back into this group box.
            if (m_InfoIcon != null)
            {
                ((Grid) m_InfoIcon.Parent).Children.Remove(m_InfoIcon);
                m_InfoIcon.ToolTipContentRequested -= M_InfoIcon_ToolTipContentRequested;
            }

            // InfoIconExtent sets both sides; with the defaults the icon is 16 by 16, 2 pixels
            // from the top and 7 from the right.
            m_InfoIcon = new InfoIcon { Width = InfoIconExtent,
                Height = InfoIconExtent,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Source = InfoIconImage,
                Margin = InfoIconMargin};

            outerGrid.Children.Add(m_InfoIcon);

            m_InfoIcon.ToolTipContentRequested += M_InfoIcon_ToolTipContentRequested;
        }

        /// <summary>
        /// Order matters: the width limit is set first, listeners then get a chance to change
        /// InfoIconToolTipText, and only after that is the text copied into the icon.
        /// </summary>
        private void M_InfoIcon_ToolTipContentRequested(object sender, EventArgs e)
        {
            var infoIcon = (InfoIcon) sender;
            infoIcon.MaxToolTipWidth = InfoIconMaxToolTipWidth;
            ToolTipTextRequest?.Invoke(this, EventArgs.Empty);

            infoIcon.SetToolTipTextContent(InfoIconToolTipText);
        }

        private InfoIcon m_InfoIcon;

        /// <summary>
        /// Only promotes None to Info when there is text. The assignment goes through Reset and
        /// InfoIconImage, so the icon gets built; clearing the text later does not change the type
        /// back.
        /// </summary>
        protected virtual void OnInfoIconToolTipChanged()
        {
            if (InfoIconType == SectionInfoIconType.None && !string.IsNullOrEmpty(InfoIconToolTipText))
            {
                InfoIconType = SectionInfoIconType.Info;
            }
        }

        /// <summary>
        /// Maps the type to an image inside this assembly and assigns it, which in turn triggers
        /// ResetInfoIcon.
        /// </summary>
        private void Reset()
        {
            string uriString;
            switch (InfoIconType)
            {
                case SectionInfoIconType.Info:
                {
                    uriString = "/_Resources/_SectionInfoIcons\\DarkInfoHintToolTip.png";
                    break;
                }
                case SectionInfoIconType.Warning:
                {
                    uriString = "/_Resources/_SectionInfoIcons\\WarningHint.png";
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // GetExecutingAssembly returns the assembly holding this code, so a derived class in
            // another assembly still loads these images from here.
            BitmapImage bitmapImage = UIUtilities.GetImageFromResource(Assembly.GetExecutingAssembly(), uriString );
            InfoIconImage = bitmapImage;
        }

        /// <summary>
        /// Examines the first FrameworkElement in PART_ContentPresenterHost: under None it unwraps
        /// a ScrollViewer back to its ContentPresenter; under either scrolling mode it wraps a bare
        /// ContentPresenter in an ExtendedScrollViewer.
        /// </summary>
        private void ManageScrollViewer()
        {
            if (m_IsTemplateApplied)
            {
                if (ScrollViewerMode != ScrollViewerMode.None || m_IsScrollViewerModeDirty)
                {
                    m_IsScrollViewerModeDirty = true;
                    Grid contentPresenterHost= (Grid) Template.FindName("PART_ContentPresenterHost", this);
                    if (contentPresenterHost != null)
                    {
                        FrameworkElement value = contentPresenterHost.Children.OfType<FrameworkElement>().FirstOrDefault();
                        if (value != null)
                        {
                            switch (ScrollViewerMode)
                            {
                                case ScrollViewerMode.None:
                                {
                                    var currentScrollViewer = value as ScrollViewer;
                                    if (currentScrollViewer != null)
                                    {
                                        ContentPresenter contentPresenter = (ContentPresenter) currentScrollViewer.Content;
                                        // The presenter is detached from the ScrollViewer before
                                        // being re-added, since a WPF element can have only one
                                        // logical parent at a time.
                                        currentScrollViewer.Content = null;
                                        contentPresenterHost.Children.Remove(value);
                                        contentPresenterHost.Children.Add(contentPresenter);
                                    }

                                    break;
                                }
                                case ScrollViewerMode.Vertically:
                                case ScrollViewerMode.HorizontallyAndVertically:
                                {
                                    var currentContentPresenter = value as ContentPresenter;
                                    if (currentContentPresenter != null)
                                    {
                                        // Removed from the host first for the same single-parent
                                        // reason before it becomes the ScrollViewer's content.
                                        contentPresenterHost.Children.Remove(value);

                                        ExtendedScrollViewer scrollViewerAdder = new ExtendedScrollViewer();
                                        scrollViewerAdder.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                                        scrollViewerAdder.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                                        // Disabling horizontal scrolling makes the content get the
                                        // viewport's width, so only vertical scrolling remains.
                                        if (ScrollViewerMode == ScrollViewerMode.Vertically)
                                        {
                                            scrollViewerAdder.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                                        }

                                        scrollViewerAdder.Content = currentContentPresenter;
                                        contentPresenterHost.Children.Add(scrollViewerAdder);
                                    }

                                    break;
                                }
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                        }
                    }
                }
            }
        }
    }
}
