using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Globalization;

namespace BrideVik
{
    /// <summary>
    /// A text box with some extra features like SelectAll on focus and property validation on focus lost or return key.
    /// 
    /// Validation supports binding validation rules and overriding the IsValid method for custom recognition.
    /// 
    /// The IsValid method is used to decide whether invalid return key presses or focus lost situations reset
    /// the binding source value.
    /// 
    /// Custom validation: Override the IsValid method
    /// Binding validation: If the nested bindingExpression has a ParentBinding with ValidationRules, then
    /// the validation is checked with these rules. In case the validation fails, no source value is updated.
    /// 
    /// </summary>
    public class ExtendedTextBox : TextBox, IValueInputBox
    {
        /// <summary>
        /// Defaults to false, so every dialog that does not set it keeps the original Enter, Escape
        /// and focus-loss behaviour.
        /// </summary>
        public static readonly DependencyProperty ForceValidInputProperty = DependencyProperty.Register("ForceValidInput",
            typeof(bool), typeof(ExtendedTextBox), new PropertyMetadata(false));


        /// <summary>
        /// Gets or sets a bool flag indicating whether source value updates are performed only
        /// after a read check returned true. The check is either the IsValid method or
        /// the check against binding validation rules.
        /// 
        /// ATTENTION: it will completely change the behaviour of the text box
        /// to a more robust way of validating content, while also reducing the
        /// currently supported behaviour (e.g. IsSelectAllOnFocusActive does no longer work)
        /// </summary>
        /// <remarks>
        /// Default: false
        /// </remarks>
        /// <remarks>
        /// The next updated AddElementView UI is the first one using this mode.
        /// The default value and the former behaviour shall not change so that all other
        /// dialogs won't be affected.
        /// </remarks>
        public bool ForceValidInput
        {
            get { return (bool)GetValue(ForceValidInputProperty); }
            set { SetValue(ForceValidInputProperty, value); }
        }

        public static readonly DependencyProperty ReadOnlyBackgroundProperty = DependencyProperty.Register("ReadOnlyBackground",
            typeof(Brush), typeof(ExtendedTextBox), new PropertyMetadata(Styles.Theme.ReadOnlyTextBoxBrush));

        /// <summary>
        /// Gets or sets the brush to be used for the read only background.
        /// </summary>
        /// <remarks>
        /// The default <see cref="Brush"/> can be overridden in the UI resources by using the key "ExtendedTextBox.ReadOnlyBackground".
        /// </remarks>
        public Brush ReadOnlyBackground
        {
            get { return (Brush)this.GetValue(ReadOnlyBackgroundProperty); }
            set { this.SetValue(ReadOnlyBackgroundProperty, value); }
        }

        public bool IsClearFocusOnEnterDisabled
        {
            get;
            set;
        }


        /// <summary>
        /// Kept in a field so the controller, which subscribes to this box's IsVisibleChanged,
        /// lives as long as the box.
        /// </summary>
        private readonly TextBoxErrorAdornerController m_ErrorAdornerController;
        private bool m_AcceptsReturnWithAltKey;


        public event EventHandler TakeoverRequested;

        public ExtendedTextBox() : base()
        {
            // Created before anything else so the error display follows IsVisibleChanged from the
            // start.
            m_ErrorAdornerController = new TextBoxErrorAdornerController(this);

            Padding = new Thickness(2, 2, 2, 1);
            PreviewLostKeyboardFocus += new KeyboardFocusChangedEventHandler(ExtendedTextBox_PreviewLostKeyboardFocus);
            // Both flags are set here as per-instance defaults; callers may change them after
            // construction.
            IsSelectAllOnFocusActive = true;
            IsUndoEnabled = false;
            LostKeyboardFocus += ExtendedTextBox_LostKeyboardFocus;
            UpdateBackground();
        }

        public bool IsSelectAllOnFocusActive { get; set; }

        /// <summary>
        /// When true, the special enter processing (adding \r\n on Alt+Enter) is enabled.
        /// </summary>
        /// <remarks>
        /// It is intended to be used together with the <see cref="HmiBox"/> and <see cref="StateBox"/> property views, because
        /// only in these cases the \r\n character issue arises.
        /// </remarks>
        /// <seealso cref="TextBox.AcceptsReturn"/>
        public bool AcceptsReturnWithAltKey
        {
            get { return m_AcceptsReturnWithAltKey; }
            set
            {
                m_AcceptsReturnWithAltKey = value;
                AcceptsReturn = value;
            }
        }

        private void UpdateBackground()
        {
            if (IsReadOnly)
            {
                Background = ReadOnlyBackground;
            }
            else
            {
                Background = Brushes.White;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // ReadOnlyBackground only applies while IsReadOnly is true, so a change to either one
            // has to recompute the background.
            if (e.Property == IsReadOnlyProperty || e.Property == ReadOnlyBackgroundProperty)
            {
                UpdateBackground();
            }
        }
        
        /// <summary>
        /// When the keyoard focus is lost, perform update of source value
        /// </summary>
        private void ExtendedTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A read-only or disabled box never writes back to the source when focus leaves it.
            if (!IsReadOnly && IsEnabled)
            {
                TryApplyValue();
            }
        }

        /// <summary>
        /// Check whether the current text contents could be successfully applied, i.e. no binding validation rule is broken
        /// </summary>
        public bool IsValid()
        {
            // test binding validation success of bindingexpression validation rules
            BindingExpression bindingExpression = GetBindingExpression(TextBox.TextProperty);

            if (bindingExpression == null) {
                //No more checks possible
                return true;
            }

            Binding bindingToCheck = bindingExpression.ParentBinding;

            if (bindingToCheck == null) {
                //We can't check anything else
                return true;
            }

            foreach (ValidationRule rule in bindingToCheck.ValidationRules)
            {
                // A rule that returns null counts as a failure, the same as an invalid result.
                ValidationResult res = rule.Validate(Text, System.Globalization.CultureInfo.CurrentCulture,
                    bindingExpression);

                if (res == null || !res.IsValid)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Check the IsValid method and update the source value if it returned true.
        /// </summary>
        /// <remarks>
        /// <para>
        /// For example a numeric ExtendedTextBox can
        /// check whether the text contents is a valid double (in case of a double source value
        /// property), and if so, update the source value, otherwise don't perform a source update.
        /// </para>
        /// </remarks>
        public void TryApplyValue()
        {
            // Any exception from validation or UpdateSource is swallowed, so a failed write never
            // stops TakeoverRequested from being raised below.
            try
            {
                // test binding validation success
                BindingExpression bindingExpression = GetBindingExpression(TextBox.TextProperty);

                // The source is written only if the binding validates; otherwise the source keeps
                // its old value.
                if (bindingExpression != null && bindingExpression.ValidateWithoutUpdate())
                {
                    bindingExpression.UpdateSource();
                }
            }
            catch (System.Exception)
            {
            }

            //shall happen in any situation: a focus loster or validation rule violator shall update text box
            if (TakeoverRequested != null)
            {
                TakeoverRequested(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Checks the input when the focus is about to be lost.
        /// </summary>
        private void ExtendedTextBox_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // The source value update will overwrite the current text box content
            // with the source value no matter if valid or not, so we cannot allow focus set to other control
            // (e.g. DataGrid row or Window on close) because we cannot trust the text box content.
            // We scan for parent elements of our text box to check whether we are really loosing focus.

            // While loading of a window element (e.g. Tabcontrol child selection)
            // we cannot check the parents (none of them has been initialized), so
            // we check visibility first.
            if (!IsVisible)
                return;

            // Do not perform focus check for data grid cells because we apply changes on row change here
            DataGrid textDataGrid = UIUtilities.FindVisualParent<DataGrid>(this);
            // A data grid cell that is not in edit mode is left alone, because grid edits are
            // committed when the row changes.
            DataGridCell dataGridCell = UIUtilities.FindVisualParent<DataGridCell>(this);
            if (dataGridCell != null && !dataGridCell.IsEditing)
            {
                return;
            }

            // returns grid if a dataGrid is the parent element
            object newFocusDataGrid = null;
            if (e.NewFocus != null)
            {
                newFocusDataGrid = UIUtilities.FindVisualParent<DataGrid>(e.NewFocus as DependencyObject);
            }

            // We are allowed to switch between cells but not leave the grid.
            bool isFocusInCell = e.NewFocus is DataGridCell && newFocusDataGrid == textDataGrid;

            if (ForceValidInput)
            {
                //we only update if the focus is switched OUTSIDE the datagrid
                //(otherwise the current selected cell would be overwriten maybe
                //between first keypress for cell selection)
                if (!isFocusInCell)
                {
                    // test binding validation success and simulate key enter
                    BindingExpression bindingExpression = GetBindingExpression(TextBox.TextProperty);

                    // Only the first validation rule is checked here, while IsValid checks every
                    // rule.
                    if (bindingExpression != null && bindingExpression.ParentBinding.ValidationRules.Count > 0)
                    {
                        // The text is captured now, because the message below is shown later
                        // through the dispatcher.
                        string enteredText = Text;
                        ValidationRule valRule = bindingExpression.ParentBinding.ValidationRules[0];
                        ValidationResult res = valRule.Validate(Text, CultureInfo.CurrentCulture);

                        //Just show the message if validation fails
                        if (!res.IsValid)
                        {
                            //do not leave the cell when we show an error (maybe that's not enough in all scenarios
                            if (textDataGrid != null)
                                textDataGrid.CancelEdit();

                            // The message is posted rather than shown at once, so no modal dialog
                            // opens in the middle of a focus change.
                            Dispatcher.BeginInvoke(
                              new Action(() =>
                              {
                                  // This assumes the rule's ErrorContent implements
                                  // IMultiLanguageText; any other content type throws here.
                                  FeedbackDialog.ShowCriticalErrorMessage(TextService.GetUiInstanceString("SharedControls.InputError.Title"), TextService.GetUiInstanceString("SharedControls.InputError.WrongInput", enteredText) + Environment.NewLine + ((IMultiLanguageText)res.ErrorContent).Text);
                              }));
                            return;
                        }
                    }
                }
                else
                {
                    // Inside the grid, focus stays put while the source update fails.
                    if (!TryUpdateSource())
                    {
                        //force down
                        e.Handled = true;
                        return;
                    }
                }

            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (IsSelectAllOnFocusActive)
            {
                // select the current text on focus gain
                // needed to be delayed, otherwise empty selection (possible WPF bug)
                this.Dispatcher.BeginInvoke(new Action(() => { this.SelectAll(); }));
            }
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
          if (ForceValidInput)
          {
            // In ForceValidInput mode, both Enter and Tab are blocked while the value fails
            // validation.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
              if (!TryUpdateSource())
              {
                //force down
                if (e.Key == Key.Return && !IsClearFocusOnEnterDisabled)
                {
                  // When the value is invalid, Enter still takes focus away unless
                  // IsClearFocusOnEnterDisabled is set, but the event is always handled.
                  if (!TryFocusParent())
                    Keyboard.ClearFocus();
                }
                e.Handled = true;
                return;
              }
            }
          }

            if (!ForceValidInput && e.Key == Key.Escape)
            {
                // Escape reloads the source value into the text and drops the typed edit; this
                // works only when ForceValidInput is off.
                if (TryUpdateTarget())
                {
                    // TextBox default on escape is select all on escape key
                    SelectAll();
                    e.Handled = true;
                }
            }

            base.OnKeyDown(e);

            // The check runs after base.OnKeyDown, so a handler in the base class that marks
            // Return as handled stops the source update.
            if (!ForceValidInput && e.Key == Key.Return && !e.Handled && !IsReadOnly)
            {
                // test binding validation success
                BindingExpression bindingExpression = GetBindingExpression(TextBox.TextProperty);

                if (bindingExpression != null)
                {
                    // The source is written without checking IsValid first; the binding's own
                    // rules decide whether the write is accepted.
                    bindingExpression.UpdateSource();

                    if (e.Key == Key.Return && IsClearFocusOnEnterDisabled == false)
                    {
                        if (TryFocusParent() == false)
                        {
                            Keyboard.ClearFocus();
                        }
                    }
                    
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// The walk goes up the logical parents and falls back to the visual parent when there is
        /// no logical one, stopping at the first focusable element.
        /// </summary>
        private bool TryFocusParent()
        {
            FrameworkElement nextParent = Parent as FrameworkElement;
            while (nextParent != null)
            {
                if (nextParent.Focusable)
                {
                    nextParent.Focus();
                    return true;
                }

                // The walk stops when a parent is not a FrameworkElement, for example a
                // ContentElement.
                if (nextParent.Parent is FrameworkElement)
                {
                    nextParent = nextParent.Parent as FrameworkElement;
                }
                else
                {
                    nextParent = VisualTreeHelper.GetParent(nextParent) as FrameworkElement;
                }
            }

            return false;
        }
        /// <summary>
        /// This returns false when validation fails or when the box still reports an error after
        /// the update, for example one raised by the converter.
        /// </summary>
        private bool TryUpdateSource()
        {
            // test binding validation success
            BindingExpression bindingExpression = GetBindingExpression(TextBox.TextProperty);

            if (bindingExpression != null)
            {
                // remove old error state
                Validation.ClearInvalid(bindingExpression);

                // try to validate binding value
                if (bindingExpression.ValidateWithoutUpdate())
                {
                    bindingExpression.UpdateSource();
                }
                else
                {
                    return false;
                }

                //we need to "getError" - maybe if will leave the textbox after we changed the cell, we will switch back!
                if (Validation.GetHasError(this))
                    return false;
            }

            return true;
        }
        // updates the target and returns false when the validation fails
        private bool TryUpdateTarget()
        {
            // test binding validation success
            BindingExpression bindingExpression = GetBindingExpression(TextBox.TextProperty);

            if (bindingExpression != null)
            {
                // remove old error state
                Validation.ClearInvalid(bindingExpression);

                // update target value
                bindingExpression.UpdateTarget();

                if (Validation.GetHasError(this))
                    return false;
            }

            return true;
        }

        public static bool AreEnterKeyModifiersActive()
        {
            // Only one modifier pressed alone counts; a combination such as Ctrl+Shift does not.
            return Keyboard.Modifiers == ModifierKeys.Alt
               || Keyboard.Modifiers == ModifierKeys.Shift
               || Keyboard.Modifiers == ModifierKeys.Control;
        }

        /// <summary>
        /// This runs in the preview phase, so the line break is inserted before the base TextBox,
        /// or OnKeyDown, sees the Return.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (AcceptsReturnWithAltKey)
            {
                if (AreEnterKeyModifiersActive() && e.Key == Key.Return)
                {
                    //insert a Enter char in the Text at the end or in the middle (cursor)

                    string newLine = Environment.NewLine;
                    // Example: text "ab" with the caret at 1 becomes "a\r\nb" and the caret moves
                    // to 3.
                    if (CaretIndex == this.Text.Length)
                    {
                        this.Text += newLine;
                        CaretIndex = this.Text.Length;
                    }
                    else
                    {
                        int origCursor = CaretIndex;
                        string origString = this.Text;
                        this.Text = origString.Substring(0, origCursor) + newLine + origString.Substring(origCursor, origString.Length - origCursor);
                        CaretIndex = origCursor + newLine.Length;
                    }
                    
                    e.Handled = true;
                }
                else if (Keyboard.IsKeyDown(Key.Return) && !IsClearFocusOnEnterDisabled)
                {
                    Keyboard.ClearFocus();
                    e.Handled = true;
                }
            }

            base.OnPreviewKeyDown(e);
        }
   }
}
