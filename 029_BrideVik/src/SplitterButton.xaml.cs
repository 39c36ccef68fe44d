/*
 * A button that picks one of its own resource styles from two dependency properties: the panel
 * type and whether the panel is expanded. A change to either property runs the same callback,
 * which restyles the button. Restyling is skipped until the button has loaded, and a one-time
 * Loaded handler then applies the first style.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BrideVik
{
    public partial class SplitterButton : Button
    {
        #region Properties

        /// <summary>
        /// Defaults to ExpandLeft, and IsExpanded defaults to true, so a button with neither
        /// property set gets the ExpandRightButton style once loaded.
        /// </summary>
        public static readonly DependencyProperty SplitterPanelTypeProperty = DependencyProperty.Register("SplitterPanelType", typeof(SplitterPanelType), typeof(SplitterButton), new PropertyMetadata(SplitterPanelType.ExpandLeft, PropertyChangedCallback));

        public SplitterPanelType SplitterPanelType
        {
            get { return (SplitterPanelType)GetValue(SplitterPanelTypeProperty); }
            set { SetValue(SplitterPanelTypeProperty, value); }
        }

        /// <summary>
        /// Both properties are registered with SplitterButton as owner, so d is always a
        /// SplitterButton here.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SplitterButton).UpdateStyle();
        }

        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(SplitterButton), new PropertyMetadata(true, PropertyChangedCallback));

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        #endregion

        private void UpdateStyle()
        {
            // Changes made before loading are not lost: the Loaded handler calls this again with
            // the current values.
            if (IsLoaded == false)
            {
                return;
            }

            Style style;
            // CloseButtonOnly ignores IsExpanded entirely.
            if (SplitterPanelType == SplitterPanelType.CloseButtonOnly)
            {
                // A missing key, or a resource that is not a Style, yields null, which is then
                // assigned to Style.
                style = Resources["CloseButton"] as Style;
            }
            else
            {
                if (IsExpanded == true)
                {
                    // When expanded, each type maps to the opposite direction's style. For
                    // example, ExpandLeft uses ExpandRightButton.
                    switch (SplitterPanelType)
                    {
                        case SplitterPanelType.ExpandRight: style = Resources["ExpandLeftButton"] as Style; break;
                        case SplitterPanelType.ExpandLeft: style = Resources["ExpandRightButton"] as Style; break;
                        case SplitterPanelType.ExpandTop: style = Resources["ExpandBottomButton"] as Style; break;
                        case SplitterPanelType.ExpandBottom: style = Resources["ExpandTopButton"] as Style; break;
                        // Any type value not listed throws, including when it comes from a
                        // property change after loading.
                        default: throw new ArgumentOutOfRangeException();
                    }
                }
                else
                {
                    switch (SplitterPanelType)
                    {
                        case SplitterPanelType.ExpandRight: style = Resources["ExpandRightButton"] as Style; break;
                        case SplitterPanelType.ExpandLeft: style = Resources["ExpandLeftButton"] as Style; break;
                        case SplitterPanelType.ExpandTop: style = Resources["ExpandTopButton"] as Style; break;
                        case SplitterPanelType.ExpandBottom: style = Resources["ExpandBottomButton"] as Style; break;
                        default: throw new ArgumentOutOfRangeException();
                    }
                }
            }

            Style = style;
        }

        public SplitterButton()
        {
            InitializeComponent();
            Loaded += SplitterButton_Loaded;
        }

        private void SplitterButton_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler detaches itself, so later Loaded events do not restyle the button again.
            Loaded -= SplitterButton_Loaded;
            UpdateStyle();
        }
    }
}
