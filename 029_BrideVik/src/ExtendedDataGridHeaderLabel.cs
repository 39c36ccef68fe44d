/*
 * A Label for data grid headers whose text comes either from a TextService lookup by text id or
 * from its HeaderText property. The text can be wrapped in an InfoDecorator tool tip and shown in
 * demi-bold. The public attached properties are set on columns, and header panels bind them into
 * the matching Internal instance properties of this label. Every Internal property change calls
 * Reset, which rebuilds the content, but only once the label is loaded. The Loaded handler runs
 * the first Reset and then unsubscribes, so later rebuilds come from property changes alone.
 */
namespace BrideVik
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    public class ExtendedDataGridHeaderLabel : Label
    {
        /// <summary>
        /// Attached property set on a column; the header panels copy it into InternalIsBold.
        /// </summary>
        public static readonly DependencyProperty IsBoldProperty
            = DependencyProperty.RegisterAttached("IsBold", typeof(bool), typeof(ExtendedDataGridHeaderLabel), new PropertyMetadata(false));

        public static readonly DependencyProperty TextIdProperty
            = DependencyProperty.RegisterAttached("TextId", typeof(string), typeof(ExtendedDataGridHeaderLabel), new PropertyMetadata(null));

        /// <summary>
        /// Only ExtendedHeaderPanel binds this parameter; the check box header leaves it unset, so
        /// its text is never parametrized.
        /// </summary>
        public static readonly DependencyProperty TextIdParameterProperty
            = DependencyProperty.RegisterAttached("TextIdParameter", typeof(string), typeof(ExtendedDataGridHeaderLabel), new PropertyMetadata(null));

        public static readonly DependencyProperty InfoIconToolTipTextIdProperty
            = DependencyProperty.RegisterAttached("InfoIconToolTipTextId", typeof(string), typeof(ExtendedDataGridHeaderLabel), new PropertyMetadata(null));

        /// <summary>
        /// The Internal properties are what Reset reads; each one shares the callback that rebuilds
        /// the content.
        /// </summary>
        public static readonly DependencyProperty InternalTextIdProperty = DependencyProperty.Register("InternalTextId", typeof(string), typeof(ExtendedDataGridHeaderLabel), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty InternalTextIdParameterProperty = DependencyProperty.Register("InternalTextIdParameter", typeof(string), typeof(ExtendedDataGridHeaderLabel), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty InternalInfoIconToolTipTextIdProperty = DependencyProperty.Register("InternalInfoIconToolTipTextId", typeof(string), typeof(ExtendedDataGridHeaderLabel), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty InternalIsBoldProperty = DependencyProperty.Register("InternalIsBold", typeof(bool), typeof(ExtendedDataGridHeaderLabel), new PropertyMetadata(false, PropertyChangedCallback));

        public static bool GetIsBold(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsBoldProperty);
        }

        public static void SetIsBold(DependencyObject obj, bool value)
        {
            obj.SetValue(IsBoldProperty, value);
        }

        public static string GetTextId(DependencyObject obj)
        {
            return (string)obj.GetValue(TextIdProperty);
        }

        public static void SetTextId(DependencyObject obj, string value)
        {
            obj.SetValue(TextIdProperty, value);
        }

        public static string GetTextIdParameter(DependencyObject obj)
        {
            return (string)obj.GetValue(TextIdParameterProperty);
        }

        public static void SetTextIdParameter(DependencyObject obj, string value)
        {
            obj.SetValue(TextIdParameterProperty, value);
        }

        public static string GetInfoIconToolTipTextId(DependencyObject obj)
        {
            return (string)obj.GetValue(InfoIconToolTipTextIdProperty);
        }

        public static void SetInfoIconToolTipTextId(DependencyObject obj, string value)
        {
            obj.SetValue(InfoIconToolTipTextIdProperty, value);
        }

        public string InternalTextId
        {
            get { return (string)GetValue(InternalTextIdProperty); }
            set { SetValue(InternalTextIdProperty, value); }
        }

        public string InternalTextIdParameter
        {
            get { return (string)GetValue(InternalTextIdParameterProperty); }
            set { SetValue(InternalTextIdParameterProperty, value); }
        }

        public string InternalInfoIconToolTipTextId
        {
            get { return (string)GetValue(InternalInfoIconToolTipTextIdProperty); }
            set { SetValue(InternalInfoIconToolTipTextIdProperty, value); }
        }

        public bool InternalIsBold
        {
            get { return (bool)GetValue(InternalIsBoldProperty); }
            set { SetValue(InternalIsBoldProperty, value); }
        }

        /// <summary>
        /// Registered only on this type, so the cast holds for every object the callback receives.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((ExtendedDataGridHeaderLabel)dependencyObject).Reset();
        }

        /// <summary>
        /// Fallback text used when no text id is set. The content binds to it, so later changes
        /// show without a Reset.
        /// </summary>
        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }

        /// <summary>
        /// HeaderTextProperty
        /// Identifies the HeaderText dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof(string), typeof(ExtendedDataGridHeaderLabel), new PropertyMetadata(null));

        public ExtendedDataGridHeaderLabel()
            : base()
        {
            Loaded += ExtendedDataGridHeaderLabel_Loaded;
            Margin = new Thickness(0);
            Padding = new Thickness(5, 5, 5, 5);
        }

        void ExtendedDataGridHeaderLabel_Loaded(object sender, RoutedEventArgs e)
        {
            Reset();
            // Unhooked after the first run because property changes drive every later Reset.
            Loaded -= ExtendedDataGridHeaderLabel_Loaded;
        }

        void Reset()
        {
            // Before loading, changes are ignored; the Loaded handler catches up with whatever
            // values were set by then.
            if (!IsLoaded)
                return;

            // With a tool tip id, the content becomes an InfoDecorator that shows the looked-up
            // tool tip and holds a TextBlock for the header text.
            if (!string.IsNullOrEmpty(InternalInfoIconToolTipTextId))
            {
                InfoDecorator infoDecorator = new InfoDecorator();
                infoDecorator.HorizontalAlignment = HorizontalAlignment.Stretch;
                TextService.UiInstance.GetText(InternalInfoIconToolTipTextId).BindToProperty(infoDecorator, InfoDecorator.ToolTipTextProperty);

                TextBlock textBlock = new TextBlock();

                if (!string.IsNullOrEmpty(InternalTextId))
                {
                    // A non-empty parameter selects the parametrized lookup; otherwise the plain
                    // text for the id is used.
                    if (string.IsNullOrEmpty(InternalTextIdParameter))
                    {
                        TextService.UiInstance.GetText(InternalTextId).BindToProperty(textBlock, TextBlock.TextProperty);
                    }
                    else
                    {
                        TextService.UiInstance.GetParametrizedText(InternalTextId, InternalTextIdParameter).BindToProperty(textBlock, TextBlock.TextProperty);
                    }
                }
                else
                {
                    // No text id: the TextBlock mirrors HeaderText through a binding instead.
                    textBlock.SetBinding(TextBlock.TextProperty, new Binding { Source = this, Path = new PropertyPath(HeaderTextProperty) });
                }

                textBlock.HorizontalAlignment = HorizontalAlignment.Left;

                // Bold is applied to the inner TextBlock here, because in this branch it, not the
                // label, renders the text.
                if (InternalIsBold)
                {
                    textBlock.FontWeight = FontWeights.DemiBold;
                }

                infoDecorator.Content = textBlock;
                infoDecorator.HorizontalContentAlignment = HorizontalAlignment.Stretch;

                // Stretch on both the label and the decorator lets the decorator fill the header
                // width.
                this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                this.Content = infoDecorator;
            }
            else
            {
                // Without a tool tip, the label's own content carries the text, so bold is set as
                // the inherited TextBlock font weight on the label.
                if (InternalIsBold)
                {
                    TextBlock.SetFontWeight(this, FontWeights.DemiBold);
                }

                if (!string.IsNullOrEmpty(InternalTextId))
                {
                    if (string.IsNullOrEmpty(InternalTextIdParameter))
                    {
                        // The looked-up text is bound straight into Content, replacing any
                        // decorator set by an earlier Reset.
                        TextService.UiInstance.GetText(InternalTextId).BindToProperty(this, ContentProperty);
                    }
                    else
                    {
                        TextService.UiInstance.GetParametrizedText(InternalTextId, InternalTextIdParameter).BindToProperty(this, ContentProperty);
                    }
                }
                else
                {
                    this.SetBinding(ContentProperty, new Binding { Source = this, Path = new PropertyPath(HeaderTextProperty) });
                }
            }
        }
    }
}
