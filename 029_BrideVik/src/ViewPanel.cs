namespace BrideVik
{
    using System.Windows;
    using BrideVik.Styles;


    /// <summary>
    /// Represents a control that can have a header.
    /// </summary>
    public class ViewPanel
        : System.Windows.Controls.ContentControl
    {
        /// <summary>
        /// Gets or sets a value indicating whether expand and collapse is supported by this instance.
        /// </summary>
        public bool IsExpandCollapseSupported
        {
            get
            {
                return (bool)GetValue(IsExpandCollapseSupportedProperty);
            }
            set
            {
                SetValue(IsExpandCollapseSupportedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return (bool)GetValue(IsExpandedProperty);
            }
            set
            {
                SetValue(IsExpandedProperty, value);
            }
        }

        /// <summary>
        /// Callback for <see cref="IsExpandedProperty"/>.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void IsExpandedPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Every change to IsExpanded is written to the shared store, including the value
            // restored from the store on first template application, so a restore simply rewrites
            // the same entry.
            ViewPanel viewPanel = (ViewPanel)d;
            // The save is skipped when no scope name is set, so unnamed panels still toggle but
            // remember nothing.
            viewPanel.SaveState();
        }

        /// <summary>
        /// Gets or sets the visibility of the content presenter.
        /// </summary>
        public Visibility ContentPresenterVisibility
        {
            get
            {
                return (Visibility)GetValue(ContentPresenterVisibilityProperty);
            }
            set
            {
                SetValue(ContentPresenterVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the expand collapse state.
        /// </summary>
        public string ExpandCollapsedScopeName
        {
            get
            {
                return (string)GetValue(ExpandCollapsedScopeNameProperty);
            }
            set
            {
                SetValue(ExpandCollapsedScopeNameProperty, value);
            }
        }

        /// <summary>
        /// Callback for <see cref="ExpandCollapsedScopeNameProperty"/>.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ViewPanel viewPanel = (ViewPanel)d;
            // Setting a non-empty scope name turns expand/collapse support on; clearing the name
            // later never turns it back off.
            if (!string.IsNullOrEmpty(viewPanel.ExpandCollapsedScopeName))
            {
                viewPanel.IsExpandCollapseSupported = true;
            }
        }

        #region Title Properties

        /// <summary>
        /// Gets or sets the brush that is used to render the header.
        /// </summary>
        public System.Windows.Media.Brush TitleBackground
        {
            get
            {
                return (System.Windows.Media.Brush)GetValue(TitleBackgroundProperty);
            }
            set
            {
                SetValue(TitleBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the double value that indicates the radius of the ellipse that is used to round the 
        /// corners of the header.
        /// </summary>
        public double TitleRadiusX
        {
            get
            {
                return (double)GetValue(TitleRadiusXProperty);
            }
            set
            {
                SetValue(TitleRadiusXProperty, value);
            }
        }

        /// <summary>
        /// Gets or set the double value that indicates the y-radius of the ellipse that is used to round the 
        /// corners of the header.
        /// </summary>
        public double TitleRadiusY
        {
            get
            {
                return (double)GetValue(TitleRadiusYProperty);
            }
            set
            {
                SetValue(TitleRadiusYProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the font size of the title text.
        /// </summary>
        public double TitleFontSize
        {
            get
            {
                return (double)GetValue(TitleFontSizeProperty);
            }
            set
            {
                SetValue(TitleFontSizeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the font weight of the title text.
        /// </summary>
        public System.Windows.FontWeight TitleFontWeight
        {
            get
            {
                return (System.Windows.FontWeight)GetValue(TitleFontWeightProperty);
            }
            set
            {
                SetValue(TitleFontWeightProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the height of the top region header.
        /// </summary>
        public double TitleHeight
        {
            get
            {
                return (double)GetValue(TitleHeightProperty);
            }
            set
            {
                SetValue(TitleHeightProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the padding of the header.
        /// </summary>
        public Thickness TitlePadding
        {
            get
            {
                return (Thickness)GetValue(TitlePaddingProperty);
            }
            set
            {
                SetValue(TitlePaddingProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the header text.
        /// </summary>
        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        #endregion Properties

        #region Dependency properties
        /// <summary>
        /// Identifies the <see cref="IsExpandCollapseSupported"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExpandCollapseSupportedProperty =
            DependencyProperty.Register("IsExpandCollapseSupported", typeof(bool), typeof(ViewPanel),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="IsExpanded"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ViewPanel),
                new PropertyMetadata(true, IsExpandedPropertyChangedCallback));

        /// <summary>
        /// Identifies the <see cref="ContentPresenterVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentPresenterVisibilityProperty =
            DependencyProperty.Register("ContentPresenterVisibility", typeof(Visibility), typeof(ViewPanel),
                new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Identifies the <see cref="ExpandCollapsedScopeName"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpandCollapsedScopeNameProperty =
            DependencyProperty.Register("ExpandCollapsedScopeName", typeof(string), typeof(ViewPanel),
                new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Specifies the title background brush.
        /// </summary>
        public static readonly DependencyProperty TitleBackgroundProperty =
            DependencyProperty.Register("TitleBackground", typeof(System.Windows.Media.Brush), typeof(ViewPanel),
                new PropertyMetadata(Theme.ViewPanelTitleBackgroundBrush));

        /// <summary>
        /// Identifies the dependency property that defines the TitleRadiusX property of the ViewPanel.
        /// </summary>
        public static readonly DependencyProperty TitleRadiusXProperty =
            DependencyProperty.Register("TitleRadiusX", typeof(double), typeof(ViewPanel), 
                new PropertyMetadata(4.0));

        /// <summary>
        /// Identifies the dependency property that defines the TitleRadiusY property of the ViewPanel.
        /// </summary>
        public static readonly DependencyProperty TitleRadiusYProperty =
            DependencyProperty.Register("TitleRadiusY", typeof(double), typeof(ViewPanel), 
                new PropertyMetadata(4.0));

        /// <summary>
        /// Identifies the dependency property that defines the FontSize property of the TitleText.
        /// </summary>
        public static readonly DependencyProperty TitleFontSizeProperty =
            DependencyProperty.Register("TitleFontSize", typeof(double), typeof(ViewPanel), 
                new PropertyMetadata(14.0));

        /// <summary>
        /// Identifies the dependency property that defines the FontWeight property of the TitleText.
        /// </summary>
        public static readonly DependencyProperty TitleFontWeightProperty =
            DependencyProperty.Register("TitleFontWeight", typeof(System.Windows.FontWeight), typeof(ViewPanel),
                new PropertyMetadata(FontWeights.DemiBold));

        /// <summary>
        /// Identifies the dependency property that defines the height of the top region.
        /// </summary>
        public static readonly DependencyProperty TitleHeightProperty =
            DependencyProperty.Register("TitleHeight", typeof(double), typeof(ViewPanel), 
                new PropertyMetadata(25.0));

        /// <summary>
        /// Identifies the dependency property that defines the padding property of the ViewPanel header.
        /// </summary>
        public static readonly DependencyProperty TitlePaddingProperty =
            DependencyProperty.Register("TitlePadding", typeof(Thickness), typeof(ViewPanel),
                new PropertyMetadata(new Thickness(7, 3, 0, 3)));

        /// <summary>
        /// Identifies the dependency property that defines the Title property of the ViewPanel.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(ViewPanel), new PropertyMetadata(null));

        #endregion Dependency properties

        static ViewPanel()
        {
            // Points the default style lookup at ViewPanel so the theme template supplying
            // PART_ExpandCollapseButton and PART_BackgroundRectangle is applied.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ViewPanel), new FrameworkPropertyMetadata(typeof(ViewPanel)));
        }

        public ViewPanel()
        {
        }

        /// <summary>
        /// Called when the core or any inherited class is invoking ApplyTemplate. 
        /// It is invoked whenever application code or internal processes (such as a rebuilding layout pass) call 
        /// ApplyTemplate. In simplest terms, this means the method is called just before a UI element displays in 
        /// an application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A non-null button means the template is being applied again, so the handlers on the
            // old parts are removed before the new parts are wired, preventing a toggle from
            // firing twice.
            if (m_ExpandCollapseButton != null)
            {
                m_ExpandCollapseButton.Click -= M_ExpandCollapseButton_Click;
                m_Background.MouseDown -= M_Background_MouseDown;
            }
            else
            {
                // Only on the first template application is the expanded state read from the
                // store; later re-templating keeps the current value instead of reloading it.
                bool isExpanded = true;
                if (!string.IsNullOrEmpty(ExpandCollapsedScopeName))
                {
                    // An unknown scope name falls back to expanded, matching the property's
                    // default of true.
                    isExpanded = ViewPanelStateStorage.GetIsExpanded(ExpandCollapsedScopeName, true);

                }
                // This assignment raises the change callback, which saves the value back under the
                // same scope name.
                IsExpanded = isExpanded;
            }

            // The template must contain both named parts with these types; if either is missing,
            // the cast or the handler wiring throws.
            m_ExpandCollapseButton = (ViewPanelExpandCollapseButton)Template.FindName("PART_ExpandCollapseButton", this);
            m_ExpandCollapseButton.Click += M_ExpandCollapseButton_Click;

            m_Background = (FrameworkElement)Template.FindName("PART_BackgroundRectangle", this);
            m_Background.MouseDown += M_Background_MouseDown;
        }

        private void M_Background_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a double click on the header background toggles, so a single click there leaves
            // the panel unchanged; marking it handled keeps the click from reaching parent
            // elements.
            if (e.ClickCount == 2)
            {
                IsExpanded = !IsExpanded;
                e.Handled = true;
            }
        }

        private void M_ExpandCollapseButton_Click(object sender, RoutedEventArgs e)
        {
            // Marking the click handled stops it from bubbling to ancestors that might react to
            // the same button press.
            IsExpanded = !IsExpanded;
            e.Handled = true;
        }

        private System.Windows.FrameworkElement m_Background;
        private ViewPanelExpandCollapseButton m_ExpandCollapseButton;

        private void SaveState()
        {
            // The store rejects a null name, so it is only touched when a scope name is set; an
            // empty name is skipped as well.
            if (!string.IsNullOrEmpty(ExpandCollapsedScopeName))
            {
                ViewPanelStateStorage.SaveIsExpanded(ExpandCollapsedScopeName, IsExpanded);
            }
        }
    }
}
