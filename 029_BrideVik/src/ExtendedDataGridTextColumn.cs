/*
 * Generates the display and editing content of a text column in one of two shapes. The simple
 * shape is the base text block or an extended text box on its own; the other is a grid holding an
 * optional label, the text and an optional "..." button. Font settings are copied from the column
 * to each generated element, then the display or editing style is applied, then the column's
 * Binding, and finally fixed local alignment values that win over the style. Editing can add a
 * per-row validation rule read by reflection from the row item, and PrepareCellForEdit finds the
 * text box inside whichever shape was built.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using BrideVik._DataGrid;

namespace BrideVik
{
    public class ExtendedDataGridTextColumn
        : DataGridTextColumn
    {
        #region "Fields"
        /// <summary>
        /// Names a property on the row item that returns a ValidationRule. It is read only when an
        /// editor is generated, and only when a row item is supplied.
        /// </summary>
        public static readonly DependencyProperty ValidationRulePropertyNameProperty =
          DependencyProperty.Register(
               "ValidationRulePropertyName",
               typeof(string),
               typeof(ExtendedDataGridTextColumn),
                new PropertyMetadata(null));

        /// <summary>
        /// This margin is given to the base text block in the simple display shape only; the grid
        /// shape leaves its elements' margins alone.
        /// </summary>
        public static readonly DependencyProperty TextBlockMarginProperty =
         DependencyProperty.Register(
              "TextBlockMargin",
              typeof(Thickness),
              typeof(ExtendedDataGridTextColumn),
               new PropertyMetadata(new Thickness(2, 0, 2, 0)));

        /// <summary>
        /// Applies to the simple display text block and to the editor. The text block and label in
        /// the grid shape are always left-aligned.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty =
          DependencyProperty.Register(
               "TextAlignment",
               typeof(TextAlignment),
               typeof(ExtendedDataGridTextColumn),
                new PropertyMetadata(TextAlignment.Left));

        /// <summary>
        /// Each change re-layers the element styles through EnableMultiLine. A true value also
        /// makes each new editor set AcceptsReturnWithAltKey and IsClearFocusOnEnterDisabled, with
        /// AcceptsReturn turned off.
        /// </summary>
        public static readonly DependencyProperty IsMultiLineEnabledProperty =
           DependencyProperty.Register(
               "IsMultiLineEnabled",
               typeof(bool),
               typeof(ExtendedDataGridTextColumn),
                new PropertyMetadata(false, IsMultiLineEnabledPropertyChangedCallback));
        #endregion "Fields"

        #region "Properties"
        /// <summary>
        /// Names a boolean row property that is bound to the Visibility of the generated element or
        /// of the wrapping grid. Null or empty leaves visibility alone.
        /// </summary>
        public string IsVisiblePropertyName { get; set; }

        public string ValidationRulePropertyName
        {
            get { return (string)GetValue(ValidationRulePropertyNameProperty); }
            set { SetValue(ValidationRulePropertyNameProperty, value); }
        }

        public Thickness TextBlockMargin
        {
            get { return (Thickness)GetValue(TextBlockMarginProperty); }
            set { SetValue(TextBlockMarginProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public bool IsMultiLineEnabled
        {
            get { return (bool)GetValue(IsMultiLineEnabledProperty); }
            set { SetValue(IsMultiLineEnabledProperty, value); }
        }

        /// <summary>
        /// Defines a font weight for elements that are generated inside this column.
        /// </summary>
        public FontWeight? ElementFontWeight { get; set; }

        /// <summary>
        /// Gets or sets the button content binding.
        /// </summary>
        public BindingBase ButtonTextBinding { get; set; }

        /// <summary>
        /// Gets or sets the button visibility binding.
        /// </summary>
        public BindingBase ButtonVisibilityBinding { get; set; }

        /// <summary>
        /// Gets or sets the button tool tip binding.
        /// </summary>
        public BindingBase ButtonToolTipBinding { get; set; }

        /// <summary>
        /// Gets or sets the content binding.
        /// </summary>
        public BindingBase LabelBinding { get; set; }
        #endregion "Properties"

        #region "Methods"
        /// <summary>
        /// The old and new values are not consulted; every change leads to EnableMultiLine.
        /// </summary>
        private static void IsMultiLineEnabledPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExtendedDataGridTextColumn control = (ExtendedDataGridTextColumn)d;
            control.EnableMultiLine();
        }

        #region "Generate Element"
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            //Only use the new process when a button or a label is required.
            if (ButtonVisibilityBinding == null && LabelBinding == null)
            {
                // Only a TextBlock result is adjusted. The base has already applied ElementStyle,
                // and the local values set below take precedence over its setters.
                FrameworkElement result = base.GenerateElement(cell, dataItem);
                TextBlock resultTextBlock = result as TextBlock;
                if (resultTextBlock != null)
                {
                    resultTextBlock.VerticalAlignment = VerticalAlignment.Center;
                    resultTextBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
                    resultTextBlock.TextAlignment = TextAlignment;
                    resultTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;

                    // A null ElementFontWeight keeps whatever weight the element already has.
                    if (ElementFontWeight != null)
                    {
                        resultTextBlock.FontWeight = (FontWeight)ElementFontWeight;
                    }

                    resultTextBlock.Margin = TextBlockMargin;
                }

                ApplyVisibilityBinding(result, dataItem);

                return result;
            }

            // Create a wrapping grid to hold the text and the button
            Grid grid = new Grid();

            //Add label if binding exists
            if (this.LabelBinding != null)
            {
                // The label uses the display style and its own LabelBinding, not the column's
                // Binding. It is never trimmed, so its Auto column grows to the full label text.
                TextBlock labelElement = new TextBlock();
                SyncProperties(labelElement);
                ApplyStyle(false, false, labelElement);
                BindingOperations.SetBinding(labelElement, TextBlock.TextProperty, LabelBinding);

                labelElement.VerticalAlignment = VerticalAlignment.Center;
                labelElement.HorizontalAlignment = HorizontalAlignment.Stretch;
                labelElement.TextAlignment = TextAlignment.Left;
                labelElement.TextTrimming = TextTrimming.None;

                if (ElementFontWeight != null)
                {
                    labelElement.FontWeight = (FontWeight)ElementFontWeight;
                }

                ColumnDefinition firstCol = new ColumnDefinition();
                firstCol.Width = new GridLength(1, GridUnitType.Auto);
                grid.ColumnDefinitions.Add(firstCol);
                grid.Children.Add(labelElement);
                // Count - 1 is the column just added. The label is always added first, so it sits
                // at index 0.
                Grid.SetColumn(labelElement, grid.ColumnDefinitions.Count - 1);
            }

            // Generate a text block
            {
                // How this works is that we build up the text block's properties from the bottom up:
                // Column properties (which themselves default to application-wide default styles)
                // can be overriden by column's `ElementStyle`, and outright overriden by bindings.
                TextBlock element = new TextBlock();
                SyncProperties(element);

                ApplyStyle(false, false, element);
                // When the column has no Binding, the Text binding is cleared and the block shows
                // nothing.
                ApplyBinding(element, TextBlock.TextProperty);

                element.VerticalAlignment = VerticalAlignment.Center;
                element.HorizontalAlignment = HorizontalAlignment.Stretch;
                element.TextAlignment = TextAlignment.Left;
                element.TextTrimming = TextTrimming.CharacterEllipsis;

                ColumnDefinition secondCol = new ColumnDefinition();
                // The star column takes whatever width the Auto label and button columns leave.
                // With both present the columns are label 0, text 1 and button 2; with only a
                // button they are text 0 and button 1.
                secondCol.Width = new GridLength(1, GridUnitType.Star);
                grid.ColumnDefinitions.Add(secondCol);

                Grid.SetColumn(element, grid.ColumnDefinitions.Count - 1);
                grid.Children.Add(element);
            }

            // Generate the button
            if (ButtonVisibilityBinding != null)
            {
                Button button = new Button();
                // Not focusable, so clicking it does not take keyboard focus away from the cell.
                button.Focusable = false;
                button.Margin = new Thickness(0, 0, 0, 0);
                button.Content = "...";
                button.Click += new RoutedEventHandler(button_Click);

                // The button exists only when a visibility binding is given. Without
                // ButtonTextBinding its content stays the literal "...".
                BindingOperations.SetBinding(button, UIElement.VisibilityProperty, ButtonVisibilityBinding);
                if (ButtonToolTipBinding != null)
                {
                    BindingOperations.SetBinding(button, FrameworkElement.ToolTipProperty, ButtonToolTipBinding);
                }

                if (ButtonTextBinding != null)
                {
                    // Column button styling should not be exposed, but optionally use a
                    // binding to set the button content, set it relatively small for now:
                    button.Padding = new Thickness(6, 0, 6, 0);
                    BindingOperations.SetBinding(button, ContentControl.ContentProperty, ButtonTextBinding);
                }

                ColumnDefinition thirdCol = new ColumnDefinition();
                thirdCol.Width = new GridLength(1, GridUnitType.Auto);
                grid.ColumnDefinitions.Add(thirdCol);

                Grid.SetColumn(button, grid.ColumnDefinitions.Count - 1);
                grid.Children.Add(button);
            }

            // The visibility binding goes on the wrapping grid, which hides the label, text and
            // button together.
            ApplyVisibilityBinding(grid, dataItem);

            return grid;
        }
        #endregion

        #region "Generate Editing Element"
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // Each call builds a fresh editor, so a validation rule added below stays with this
            // row's editor alone.
            ExtendedDataGridTextBox textBox = new ExtendedDataGridTextBox();

            if (IsMultiLineEnabled)
            {
                textBox.AcceptsReturnWithAltKey = true;
                textBox.AcceptsReturn = false;
                textBox.IsClearFocusOnEnterDisabled = true;
            }

            SyncProperties(textBox);

            // Passing false for defaultToElementStyle means a null EditingElementStyle leaves the
            // editor unstyled instead of borrowing ElementStyle.
            ApplyStyle(true, false, textBox);
            ApplyBinding(textBox, TextBox.TextProperty);

            // This is set after the style, so the column's TextAlignment overrides any alignment
            // setter in EditingElementStyle.
            textBox.TextAlignment = TextAlignment;

            // Apply ValidationRule to the TextBox binding
            if (!string.IsNullOrEmpty(ValidationRulePropertyName) && dataItem != null)
            {
                // Looks up a public instance property on the row's runtime type. If the property
                // is missing, its value is not a ValidationRule, or the text has no single Binding
                // expression, validation is skipped without error.
                var prop = dataItem.GetType().GetProperty(ValidationRulePropertyName);
                if (prop != null)
                {
                    var rule = prop.GetValue(dataItem) as System.Windows.Controls.ValidationRule;
                    if (rule != null)
                    {
                        var expr = textBox.GetBindingExpression(TextBox.TextProperty);
                        if (expr != null)
                        {
                            // Apply only the specified rule, on a copy of the column's Binding
                            // that belongs to this editor alone.
                            Binding rowBinding = CopyBinding(expr.ParentBinding);
                            // The rule object comes from the row item, so each row can supply its
                            // own rule or share one instance.
                            rowBinding.ValidationRules.Add(rule);
                            // SetBinding replaces the expression that ApplyBinding created above.
                            // The editor now reads and writes through the copy, and its rule runs
                            // whenever the source is updated.
                            BindingOperations.SetBinding(textBox, TextBox.TextProperty, rowBinding);
                        }
                    }
                }
            }

            // If no label AND no button visibility binding, return the textbox alone
            if (ButtonVisibilityBinding == null && LabelBinding == null)
            {
                ApplyVisibilityBinding(textBox, dataItem);

                return textBox;
            }

            // Wrap textbox + label + button inside a grid column
            // This is so the label column is NOT editable.
            Grid grid = new Grid();

            // If a label is bound, create the label first and add it to the grid
            if (LabelBinding != null)
            {
                // Unlike the display label, this label trims with an ellipsis. It stays plain text
                // beside the editor.
                TextBlock labelElement = new TextBlock();
                SyncProperties(labelElement);
                ApplyStyle(false, false, labelElement);
                BindingOperations.SetBinding(labelElement, TextBlock.TextProperty, LabelBinding);

                labelElement.VerticalAlignment = VerticalAlignment.Center;
                labelElement.HorizontalAlignment = HorizontalAlignment.Stretch;
                labelElement.TextAlignment = TextAlignment.Left;
                labelElement.TextTrimming = TextTrimming.CharacterEllipsis;

                ColumnDefinition firstCol = new ColumnDefinition();
                firstCol.Width = new GridLength(1, GridUnitType.Auto);
                grid.ColumnDefinitions.Add(firstCol);
                grid.Children.Add(labelElement);
                Grid.SetColumn(labelElement, grid.ColumnDefinitions.Count - 1);
            }

            // Create the editable textbox column
            ColumnDefinition secondCol = new ColumnDefinition();
            secondCol.Width = new GridLength(1, GridUnitType.Star);
            grid.ColumnDefinitions.Add(secondCol);
            // With a label the text box lands in column 1; without one it lands in column 0.
            Grid.SetColumn(textBox, grid.ColumnDefinitions.Count - 1);
            grid.Children.Add(textBox);

            // If a button visibility binding exists, add the "..." button
            if (ButtonVisibilityBinding != null)
            {
                Button button = new Button();
                button.Focusable = false;
                // This button has a vertical margin of 1, where the display button has none.
                button.Margin = new Thickness(0, 1, 0, 1);
                button.Content = "...";
                button.Click += new RoutedEventHandler(button_Click);

                BindingOperations.SetBinding(button, UIElement.VisibilityProperty, ButtonVisibilityBinding);
                if (ButtonToolTipBinding != null)
                {
                    BindingOperations.SetBinding(button, FrameworkElement.ToolTipProperty, ButtonToolTipBinding);
                }

                if (ButtonTextBinding != null)
                {
                    button.Padding = new Thickness(6, 0, 6, 0);
                    BindingOperations.SetBinding(button, ContentControl.ContentProperty, ButtonTextBinding);
                }

                ColumnDefinition thirdCol = new ColumnDefinition();
                thirdCol.Width = new GridLength(1, GridUnitType.Auto);
                grid.ColumnDefinitions.Add(thirdCol);

                Grid.SetColumn(button, grid.ColumnDefinitions.Count - 1);
                grid.Children.Add(button);
            }

            // Apply the visibility binding to the wrapping grid
            ApplyVisibilityBinding(grid, dataItem);

            return grid;
        }
        #endregion

        /// <summary>
        /// The base preparation works on a TextBox, so it receives the inner text box rather than
        /// the wrapping grid. What it returns is the unedited value the grid keeps for cancelling.
        /// When no text box is found, null is returned and the base is not called.
        /// </summary>
        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            // When we use multiple cells for the column (grid, button etc.), just look for the text box child element.
            TextBox textBox = editingElement as TextBox;
            if (textBox == null)
            {
                // With a generic recursive search when searching only based on type.
                textBox = UIUtilities.FindChild<TextBox>(editingElement, null, false);
            }

            if (textBox != null)
            {
                // Centres the text vertically before the base preparation focuses the editor.
                textBox.VerticalContentAlignment = VerticalAlignment.Center;
                return base.PrepareCellForEdit(textBox, editingEventArgs);
            }
            else
            {
                return null;
            }
        }

        void button_Click(object sender, RoutedEventArgs e)
        {
            ExtendedDataGrid grid = UIUtilities.FindVisualParent<ExtendedDataGrid>(sender as DependencyObject);
            // When no ExtendedDataGrid is found, the click does nothing; otherwise the grid is
            // told which column's button was pressed.
            if (grid != null)
            {
                grid.InvokeCellDetailsButtonClicked(this);
            }
        }

        /// <summary>
        /// Only a non-null style is assigned, so an element keeps its existing style when the
        /// column has none for that mode.
        /// </summary>
        internal void ApplyStyle(bool isEditing, bool defaultToElementStyle, FrameworkElement element)
        {
            Style style = PickStyle(isEditing, defaultToElementStyle);
            if (style != null)
            {
                element.Style = style;
            }
        }

        private Style PickStyle(bool isEditing, bool defaultToElementStyle)
        {
            // Every call in this class passes false for defaultToElementStyle. Editing therefore
            // uses EditingElementStyle and display uses ElementStyle, with no fallback between
            // them.
            Style style = isEditing ? EditingElementStyle : ElementStyle;

            if (isEditing && defaultToElementStyle)
            {
                if (style == null)
                {
                    style = ElementStyle;
                }
            }

            return style;
        }

        internal void ApplyBinding(DependencyObject target, DependencyProperty property)
        {
            // The same BindingBase instance is set on every generated element, and each SetBinding
            // makes a separate expression per element. Rules added to this shared object would
            // reach every row, which is why the validation path works on a copy.
            BindingBase binding = Binding;
            if (binding != null)
            {
                BindingOperations.SetBinding(target, property, binding);
            }
            else
            {
                BindingOperations.ClearBinding(target, property);
            }
        }

        /// <summary>
        /// Copies the binding settings one by one; ValidationRules are not among them, so the copy
        /// starts with no rules.
        /// </summary>
        private static Binding CopyBinding(Binding source)
        {
            Binding copy = new Binding
            {
                Path = source.Path,
                XPath = source.XPath,
                Mode = source.Mode,
                UpdateSourceTrigger = source.UpdateSourceTrigger,
                Converter = source.Converter,
                ConverterParameter = source.ConverterParameter,
                ConverterCulture = source.ConverterCulture,
                StringFormat = source.StringFormat,
                TargetNullValue = source.TargetNullValue,
                FallbackValue = source.FallbackValue,
                ValidatesOnDataErrors = source.ValidatesOnDataErrors,
                ValidatesOnExceptions = source.ValidatesOnExceptions,
                ValidatesOnNotifyDataErrors = source.ValidatesOnNotifyDataErrors,
                NotifyOnValidationError = source.NotifyOnValidationError,
                NotifyOnSourceUpdated = source.NotifyOnSourceUpdated,
                NotifyOnTargetUpdated = source.NotifyOnTargetUpdated,
                BindsDirectlyToSource = source.BindsDirectlyToSource,
                IsAsync = source.IsAsync,
                AsyncState = source.AsyncState,
                Delay = source.Delay,
                BindingGroupName = source.BindingGroupName,
                UpdateSourceExceptionFilter = source.UpdateSourceExceptionFilter
            };

            // A Binding allows only one of ElementName, RelativeSource and Source, and setting a
            // second one throws. The first one present wins, and when none is set the copy reads
            // from the DataContext.
            if (source.ElementName != null)
            {
                copy.ElementName = source.ElementName;
            }
            else if (source.RelativeSource != null)
            {
                copy.RelativeSource = source.RelativeSource;
            }
            else if (source.Source != null)
            {
                copy.Source = source.Source;
            }

            return copy;
        }

        /// <summary>
        /// Font family, size, style, weight and foreground come from the column when it sets them;
        /// otherwise the element inherits them.
        /// </summary>
        private void SyncProperties(FrameworkElement e)
        {
            SyncColumnProperty(this, e, TextElement.FontFamilyProperty, DataGridTextColumn.FontFamilyProperty);
            SyncColumnProperty(this, e, TextElement.FontSizeProperty, DataGridTextColumn.FontSizeProperty);
            SyncColumnProperty(this, e, TextElement.FontStyleProperty, DataGridTextColumn.FontStyleProperty);
            SyncColumnProperty(this, e, TextElement.FontWeightProperty, DataGridTextColumn.FontWeightProperty);
            SyncColumnProperty(this, e, TextElement.ForegroundProperty, DataGridTextColumn.ForegroundProperty);
        }

        internal static void SyncColumnProperty(DependencyObject column, DependencyObject content,
            DependencyProperty contentProperty, DependencyProperty columnProperty)
        {
            // When the column property is at its default, the element's value is cleared so it
            // inherits from its visual parents. Any other value source, such as a local value or a
            // style, is copied onto the element as a local value.
            if (IsDefaultValue(column, columnProperty))
            {
                content.ClearValue(contentProperty);
            }
            else
            {
                content.SetValue(contentProperty, column.GetValue(columnProperty));
            }
        }

        public static bool IsDefaultValue(DependencyObject d, DependencyProperty dp)
        {
            // BaseValueSource.Default means no local value, style, template or inheritance
            // supplies the property.
            return DependencyPropertyHelper.GetValueSource(d, dp).BaseValueSource == BaseValueSource.Default;
        }

        private void EnableMultiLine()
        {
            // Runs on every change of IsMultiLineEnabled, whatever the new value. Each run adds a
            // style based on the current one, so the earlier ElementStyle and EditingElementStyle
            // stay in effect beneath the wrapping setter.
            ElementStyle = CreateWrapStyle(typeof(TextBlock), ElementStyle);
            EditingElementStyle = CreateWrapStyle(typeof(TextBox), EditingElementStyle);
        }

        private static Style CreateWrapStyle(Type targetType, Style basedOn)
        {
            // TextBox is an owner of TextBlock.TextWrappingProperty, so one setter works for both
            // target types.
            return new Style(targetType, basedOn)
            {
                Setters =
                {
                    new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap)
                }
            };
        }

        private void ApplyVisibilityBinding(FrameworkElement element, object dataItem)
        {
            // Has no binding source, so the element's DataContext, which is the row item, supplies
            // the property. True gives Visible, and false or null gives Collapsed.
            if (!string.IsNullOrEmpty(IsVisiblePropertyName))
            {
                Binding binding = new Binding(IsVisiblePropertyName)
                {
                    Mode = BindingMode.OneWay,
                    Converter = new BooleanToVisibilityConverter()
                };
                element.SetBinding(UIElement.VisibilityProperty, binding);
            }
        }
        #endregion
    }
}
