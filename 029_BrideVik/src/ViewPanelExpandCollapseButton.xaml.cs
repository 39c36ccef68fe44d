namespace BrideVik
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for ViewPanelExpandCollapseButton.xaml
    /// </summary>
    public partial class ViewPanelExpandCollapseButton
        : System.Windows.Controls.Button
    {
        /// <summary>
        /// Identifies the <see cref="IsExpanded"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ViewPanelExpandCollapseButton),
                new PropertyMetadata(false, IsExpandedPropertyChangedCallback));

        /// <summary>
        /// Gets or sets a value indicating if the panel is expanded or not.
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
            // Each change of IsExpanded swaps the button's style, so the arrow shown always
            // follows the current state.
            ViewPanelExpandCollapseButton viewPanelExpandCollapseButton = (ViewPanelExpandCollapseButton)d;
            viewPanelExpandCollapseButton.UpdateStyle();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewPanelExpandCollapseButton"/> class.
        /// </summary>
        public ViewPanelExpandCollapseButton()
        {
            InitializeComponent();

            // The style is applied again on Loaded because the named style resources may not be
            // resolvable until the element is loaded.
            Loaded += ViewPanelExpandCollapseButton_Loaded;
        }

        /// <summary>
        /// Called when the core or any inherited class is invoking ApplyTemplate. 
        /// It is invoked whenever application code or internal processes (such as a rebuilding layout pass) call 
        /// ApplyTemplate. In simplest terms, this means the method is called just before a UI element displays in 
        /// an application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The style is reapplied whenever the template is rebuilt so a new template shows the
            // arrow matching the current IsExpanded.
            base.OnApplyTemplate();
            // continue after resources are initialized
            UpdateStyle();
        }

        private void ViewPanelExpandCollapseButton_Loaded(object sender, RoutedEventArgs e)
        {
            // remove the event handler for this event
            // so that the code below is not executed multiple times.            
            Loaded -= ViewPanelExpandCollapseButton_Loaded;

            // Unsubscribing above makes this run once per instance even if the button is unloaded
            // and loaded again.
            UpdateStyle();
        }

        /// <summary>
        /// Updates the style.
        /// </summary>
        private void UpdateStyle()
        {
            // Expanded uses the "ExpandBottomButton" style and collapsed uses "ExpandTopButton";
            // both keys must exist in this button's own resources, or the style becomes null.
            Style style;
            if (IsExpanded)
            {
                style = (Style)Resources["ExpandBottomButton"];
            }
            else
            {
                style = (Style)Resources["ExpandTopButton"];
            }

            // set the style
            Style = style;
        }
    }
}
