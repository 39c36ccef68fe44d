using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.NamedParameters
{
    /// <summary>
    /// Interaction logic for NamedParameterEditor.xaml
    /// </summary>
    public partial class NamedParameterEditor : UserControl, IWeakEventListener
    {
        private INamedParameter m_NamedParameter;
        private FrameworkElement m_ActiveControl;
        /// <summary>
        /// These accessors are null unless m_ActiveControl is of that type, so at most one of them
        /// is non-null at a time. Note that TextBox is also null when the grid is active.
        /// </summary>
        private ComboBox ComboBox => m_ActiveControl as ComboBox;
        private TextBox TextBox => m_ActiveControl as TextBox;
        private Grid TextBoxWithStartEditorButton => m_ActiveControl as Grid;
        /// <summary>
        /// This relies on CreateTextBoxWithStartEditorButton adding the text box as the first child
        /// of the grid.
        /// </summary>
        private TextBox LargeStringTextBox => TextBoxWithStartEditorButton == null ? null : (TextBox)TextBoxWithStartEditorButton.Children[0];
        private ExtendedPasswordBox PasswordBox => m_ActiveControl as ExtendedPasswordBox;
        private TextBlock TextBlock => m_ActiveControl as TextBlock;

        public NamedParameterEditor()
        {
            InitializeComponent();

            // The control itself can take focus, so keyboard navigation can reach the text block.
            Focusable = true;
        }

        /// <summary>
        /// This must be called before the control is used, because every other member reads
        /// m_NamedParameter.
        /// </summary>
        public void Initialize(INamedParameter namedParameter)
        {
            m_NamedParameter = namedParameter;
            // A weak listener is used so that the parameter does not keep this control alive.
            PropertyChangedEventManager.AddListener(m_NamedParameter, this, "Value");

            EnsureActiveControlCreated(false);
        }

        /// <summary>
        /// Receives events from the centralized event manager.
        /// </summary>
        /// <param name="managerType">The type of the <see cref="T:System.Windows.WeakEventManager"/> calling this method.</param>
        /// <param name="sender">Object that originated the event.</param>
        /// <param name="e">Event data.</param>
        /// <returns>
        /// true if the listener handled the event; otherwise, false.
        /// </returns>
        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Only changes to "Value" on this parameter refresh the control. Every event is
            // reported as handled.
            if (sender == m_NamedParameter && ((PropertyChangedEventArgs)e).PropertyName == "Value")
            {
                UpdateControlValue();
            }

            return true;
        }

        /// <summary>
        /// Ensures that the active control, that is used to edit the named value, is created.
        /// </summary>
        /// <param name="startEditor">Indicates whether the editor should be started.</param>
        private void EnsureActiveControlCreated(bool startEditor)
        {
            FrameworkElement newActiveControl = null;

            // When startEditor is false, every parameter type returns to the read-only text block.
            // When it is true, the editor is chosen from the parameter type. An existing control
            // of the right kind is kept, and then nothing is rebuilt or refocused.
            if (!startEditor)
            {
                if (TextBlock == null)
                {
                    newActiveControl = CreateTextBlock();
                }
            }
            else if (m_NamedParameter.Description.Type == NamedParameterType.PredefinedValues)
            {
                if (ComboBox == null)
                {
                    newActiveControl = CreateComboBox();
                }
            }
            else if (m_NamedParameter.Description.Type == NamedParameterType.PasswordString)
            {
                if (PasswordBox == null)
                {
                    newActiveControl = CreatePasswordBox();
                }
            }
            else if (m_NamedParameter.Description.Type == NamedParameterType.LargeString || m_NamedParameter.Description.Type == NamedParameterType.FileString)
            {
                if (TextBoxWithStartEditorButton == null)
                {
                    newActiveControl = CreateTextBoxWithStartEditorButton();
                }
            }
            else
            {
                if (TextBox == null)
                {
                    newActiveControl = CreateTextBox();
                }
            }

            if (newActiveControl != null)
            {
                // The old control is cleared before the new one is added, so editorPanel always
                // holds at most one child.
                RemoveActiveControl();
                m_ActiveControl = newActiveControl;
                m_ActiveControl.Focusable = true;
                m_ActiveControl.IsHitTestVisible = true;
                editorPanel.Children.Add(newActiveControl);

                // The read-only text block is not focused here. Focusing it would raise
                // textBlock_GotFocus and switch straight back to an editor.
                if (!(m_ActiveControl is TextBlock))
                {
                    // For file and large-string parameters, the active control is a grid, so focus
                    // goes to the text box in its first column instead.
                    if (LargeStringTextBox != null)
                        LargeStringTextBox.Focus();
                    else    // TextBox
                        m_ActiveControl.Focus();
                }

                // The value is filled in only after the control becomes active, because
                // UpdateControlValue picks the branch from whichever typed accessor matches
                // m_ActiveControl.
                UpdateControlValue();

                if (TextBox != null)
                {
                    TextBox.SelectAll();
                }

                if (LargeStringTextBox != null)
                {
                    LargeStringTextBox.SelectAll();
                }
            }
        }

        /// <summary>
        /// Creates and returns a combo box.
        /// </summary>
        /// <returns>A combo box.</returns>
        private ComboBox CreateComboBox()
        {
            var comboBox = new ComboBox
            {
                ItemsSource = m_NamedParameter.Description.StandardValues,
                IsSynchronizedWithCurrentItem = true,
                DisplayMemberPath = "DisplayName"
            };

            comboBox.SelectionChanged += comboBox_SelectionChanged;
            comboBox.LostFocus += comboBox_LostFocus;

            return comboBox;
        }

        /// <summary>
        /// The focus has been lost from the owning control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Don't do anything if the combo box is open.
            if (((ComboBox)sender).IsDropDownOpen)
            {
                return;
            }

            EnsureActiveControlCreated(false);
        }

        /// <summary>
        /// Creates and returns a text box.
        /// </summary>
        /// <returns>A text box.</returns>
        private TextBox CreateTextBox()
        {
            var textBox = new ExtendedTextBox();
            textBox.LostFocus += textBox_LostFocus;
            textBox.TakeoverRequested += textBox_TakeoverRequested;
            textBox.PreviewKeyDown += textBox_PreviewKeyDown;

            return textBox;
        }

        /// <summary>
        /// Creates and returns a text box and a button to start a texteditor.
        /// </summary>
        /// <returns>A text box and a button.</returns>
        private Grid CreateTextBoxWithStartEditorButton()
        {
            var grid = new Grid() { ColumnDefinitions = { new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) } } };
            var textBox = CreateTextBox();
            grid.Children.Add(textBox);
            // The button is not focusable, so clicking it does not take focus from the text box.
            var button = new Button() { Content = "...", Padding = new Thickness(4, 0, 4, 0), Focusable = false };
            button.Click += StartEditorButton_Click;
            Grid.SetColumn(button, 1);
            grid.Children.Add(button);

            return grid;
        }

        /// <summary>
        /// The button opens either the long-text editor or a file picker, and both commit only a
        /// confirmed, non-empty result.
        /// </summary>
        private void StartEditorButton_Click(object sender, RoutedEventArgs e)
        {
            string title = m_NamedParameter.Description.DisplayName;
            var textBox = LargeStringTextBox;

            if (m_NamedParameter.Description.Type == NamedParameterType.LargeString)
            {
                var dialog = new LargeTextEditorDialog(title, textBox.Text);
                dialog.Owner = Window.GetWindow(this);
                // A cancelled dialog leaves the text and the editor untouched.
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    textBox.Text = dialog.NewValue;
                    TakeOverTextBoxValue(textBox);
                    // After the takeover, the control goes back to the read-only display.
                    EnsureActiveControlCreated(false);
                }
            }
            else
            {
                string prompt = null;
                string filter = null;

                try
                {
                    var splits = m_NamedParameter.Description.DisplayName.Split('(');
                    if (splits.Length == 2)
                    {
                        prompt = splits[0].Trim();
                        // This expects a display name such as "Log file (*.txt)". splits[1] is
                        // "*.txt)". Substring(2) drops "*." and leaves "txt)". The last character
                        // is then cut and "*." is put back, which gives the filter "*.txt". A name
                        // with no "(" or with more than one leaves prompt and filter null. A part
                        // that is too short throws, and the exception is only traced.
                        filter = splits[1].Substring(2).Trim();
                        filter = "*." + filter.Substring(0, filter.Length - 1);
                    }
                }
                catch (Exception exc)
                {
                    AppTracer.WriteLine(exc, nameof(StartEditorButton_Click));
                }

                string newFileName = UIUtilities.ShowOpenFileDialog(TextService.GetUiText("SharedControls.LargeTextEditorDialog.SelectFile").Text, filter, prompt);
                if (!string.IsNullOrEmpty(newFileName))
                {
                    textBox.Text = newFileName;
                    TakeOverTextBoxValue(textBox);
                    EnsureActiveControlCreated(false);
                }
            }
        }

        /// <summary>
        /// Creates and returns a password box.
        /// </summary>
        /// <returns>A password box.</returns>
        private ExtendedPasswordBox CreatePasswordBox()
        {
            var passwordBox = new ExtendedPasswordBox();
            passwordBox.InnerPasswordBox.LostFocus += passwordBox_LostFocus;
            passwordBox.TakeoverRequested += passwordBox_TakeoverRequested;
            passwordBox.PreviewKeyDown += passwordBox_PreviewKeyDown;
            passwordBox.InnerPasswordBox.GotFocus += InnerPasswordBox_GotFocus;

            return passwordBox;
        }

        private void InnerPasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus events can arrive after the password box has already been replaced, so this
            // handler and the ones below do nothing once it is no longer active.
            if (PasswordBox == null)
                return;

            PasswordBox.InnerPasswordBox.SelectAll();
        }

        private void passwordBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (PasswordBox == null)
                return;

            // Return commits the password and goes back to the read-only display.
            if (e.Key == Key.Return)
            {
                TakeOverPasswordBoxValue(PasswordBox);
                EnsureActiveControlCreated(false);
            }
        }

        /// <summary>
        /// The focus has been lost from the owning control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void passwordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (PasswordBox == null)
                return;

            TakeOverPasswordBoxValue(PasswordBox);
            EnsureActiveControlCreated(false);
        }

        /// <summary>
        /// Perform takeover. (The focus will not be lost.)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void passwordBox_TakeoverRequested(object sender, EventArgs e)
        {
            if (PasswordBox == null)
                return;

            TakeOverPasswordBoxValue(PasswordBox);
            EnsureActiveControlCreated(false);
        }

        /// <summary>
        /// Perform takeover. (The focus will not be lost.)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBox_TakeoverRequested(object sender, EventArgs e)
        {
            TakeOverTextBoxValue((TextBox)sender);
            EnsureActiveControlCreated(false);
        }

        private void textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return commits the text and goes back to the read-only display.
            if (e.Key == Key.Return)
            {
                TakeOverTextBoxValue((TextBox)sender);
                EnsureActiveControlCreated(false);
            }
        }

        /// <summary>
        /// The focus has been lost from the owning control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TakeOverTextBoxValue((TextBox)sender);
            EnsureActiveControlCreated(false);
        }

        /// <summary>
        /// Takes over the new value of the text box.
        /// </summary>
        /// <param name="textBox">The text box.</param>
        private void TakeOverTextBoxValue(TextBox textBox)
        {
            string invariantValue;
            if (!TryGetDisplayTextAsInvariantValue(textBox.Text, out invariantValue))
            {
                // the conversion fails: the entered value is invalid
                UpdateControlValue();
                return;
            }
            // Validity is checked on the invariant form. The raw text is passed to SetValue, which
            // converts it again the same way.
            if (m_NamedParameter.IsValueValid(invariantValue))
            {
                // converted value is valid: we can use the unformatted text from the textbox
                SetValue(textBox.Text);
            }
            else
            {
                UpdateControlValue();
            }
        }

        /// <summary>
        /// Takes over the new value of the password box.
        /// </summary>
        /// <param name="passwordBox">The password box.</param>
        private void TakeOverPasswordBoxValue(ExtendedPasswordBox passwordBox)
        {
            string invariantValue;
            if (!TryGetDisplayTextAsInvariantValue(passwordBox.InnerPasswordBox.Password, out invariantValue))
            {
                // the conversion fails: the entered value is invalid
                UpdateControlValue();
                return;
            }
            if (m_NamedParameter.IsValueValid(invariantValue))
            {
                SetValue(passwordBox.InnerPasswordBox.Password);
            }
            else
            {
                UpdateControlValue();
            }
        }

        /// <summary>
        /// Creates and returns a text block.
        /// </summary>
        /// <returns>A text block.</returns>
        private TextBlock CreateTextBlock()
        {
            var textBlock = new TextBlock()
            {
                Background = System.Windows.Media.Brushes.White,
                Padding = new Thickness(2),
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            };

            textBlock.MouseLeftButtonDown += textBlock_MouseLeftButtonDown;
            textBlock.GotFocus += textBlock_GotFocus;

            return textBlock;
        }

        private void textBlock_GotFocus(object sender, RoutedEventArgs e)
        {
            // Getting focus replaces the text block with the editor for this parameter type.
            EnsureActiveControlCreated(true);
        }

        private void textBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((TextBlock)sender).Focus();
        }

        /// <summary>
        /// Removes the active control from the visual tree.
        /// </summary>
        private void RemoveActiveControl()
        {
            if (ComboBox != null)
            {
                ComboBox.SelectionChanged -= comboBox_SelectionChanged;
            }

            m_ActiveControl = null;

            editorPanel.Children.Clear();
        }

        /// <summary>
        /// Updates the value of the active control.
        /// </summary>
        private void UpdateControlValue()
        {
            string value = m_NamedParameter.Value;

            if (ComboBox != null)
            {
                // An empty value falls back to the default, so the combo box shows the default
                // choice instead of no selection.
                if (string.IsNullOrEmpty(value))
                {
                    value = m_NamedParameter.Description.DefaultValue;
                }

                // If no standard value matches, the selected item becomes null.
                // comboBox_SelectionChanged ignores a null selection.
                var standardValue = m_NamedParameter.Description.StandardValues.FirstOrDefault(a => a.Value == value);

                // The handler is detached while the selection is set from the parameter. Otherwise
                // the change would raise SelectionChanged, which would call SetValue and write the
                // value straight back into the parameter.
                ComboBox.SelectionChanged -= comboBox_SelectionChanged;
                ComboBox.SelectedItem = standardValue;
                ComboBox.SelectionChanged += comboBox_SelectionChanged;
            }
            else if (TextBlock != null)
            {
                if (m_NamedParameter.Description.Type == NamedParameterType.PasswordString)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        TextBlock.Text = null;
                    }
                    else
                    {
                        // The text block shows only one asterisk per character of the decrypted
                        // password, never the password itself.
                        TextBlock.Text = new string('*', SimpleEncryption.DecryptString(value).Length);
                    }
                }
                else
                {
                    TextBlock.Text = GetValueAsDisplayText(value);
                }
            }
            else if (TextBox != null)
            {
                TextBox.Text = GetValueAsDisplayText(value);
            }
            else if (LargeStringTextBox != null)
            {
                LargeStringTextBox.Text = GetValueAsDisplayText(value);
            }
            else
            {
                if (PasswordBox != null)
                {
                    // The parameter holds the encrypted password. The password box needs the plain
                    // text, and TryGetDisplayTextAsInvariantValue encrypts it again when it is
                    // taken over.
                    value = SimpleEncryption.DecryptString(value);
                    PasswordBox.InnerPasswordBox.Password = value;
                }
            }
        }

        /// <summary>
        /// The selected item of the combo box has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;

            if (comboBox.SelectedItem != null)
            {
                var standardValue = (StandardValue)comboBox.SelectedItem;

                SetValue(standardValue.DisplayName);
            }
        }

        /// <summary>
        /// Sets the value of the named parameter.
        /// </summary>
        /// <param name="displayText">The new value.</param>
        private void SetValue(string displayText)
        {
            // The conversion result is not checked here. Callers pass text that has already
            // converted successfully, or a combo box display name. If no standard value has that
            // display name, an enumeration gets a null value.
            TryGetDisplayTextAsInvariantValue(displayText, out var value);
            m_NamedParameter.Value = value;
        }

        /// <summary>
        /// Takes the given invariant value and converts it to the format the control should display.
        /// </summary>
        /// <param name="invariantValue">The invariant value.</param>
        /// <returns>The formatted value.</returns>
        private string GetValueAsDisplayText(string invariantValue)
        {
            try
            {
                // The value of an empty parameter that is no boolean and no password is handled as a default value
                if (string.IsNullOrEmpty(invariantValue) && m_NamedParameter.Description.Type != NamedParameterType.PasswordString)
                {
                    invariantValue = m_NamedParameter.Description.DefaultValue;
                }

                if (m_NamedParameter.Description.Type == NamedParameterType.PredefinedValues)
                {
                    string displayText = m_NamedParameter.Description.StandardValues.FirstOrDefault(a => a.Value == invariantValue)?.DisplayName;
                    // An enumeration value with no matching standard value is shown as the stored
                    // value itself.
                    return string.IsNullOrEmpty(displayText) ? invariantValue : displayText;
                }
                else
                {
                    if (m_NamedParameter.Description.Converter != null)
                    {
                        // This is the reverse of TryGetDisplayTextAsInvariantValue: the stored
                        // invariant text is parsed with the invariant culture and shown in the
                        // current culture.
                        object converted = m_NamedParameter.Description.Converter.ConvertFromString(null, System.Globalization.CultureInfo.InvariantCulture, invariantValue);
                        // Any conversion failure below makes the display text null instead of
                        // throwing.
                        return converted == null ? null : m_NamedParameter.Description.Converter.ConvertToString(null, System.Globalization.CultureInfo.CurrentCulture, converted);
                    }
                    else
                    {
                        return invariantValue;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Takes the given display text a converts it to an invariant value as needed by named parameters.
        /// </summary>
        /// <param name="displayText">The display text.</param>
        /// <param name="invariantValue">The invariant value.</param>
        /// <returns>A value indicating whether the conversion succeeded.</returns>
        private bool TryGetDisplayTextAsInvariantValue(string displayText, out string invariantValue)
        {
            invariantValue = null;
            try
            {
                // The value of a password parameter has to be encrypted.
                if (m_NamedParameter.Description.Type == NamedParameterType.PasswordString)
                {
                    // Password values are always stored encrypted. Any text converts successfully,
                    // including empty text.
                    invariantValue = SimpleEncryption.EncryptString(displayText);
                    return true;
                }
                else if (m_NamedParameter.Description.Type == NamedParameterType.PredefinedValues)
                {
                    // The value of an enumeration parameter is not language invariant. 
                    // In order to avoid switching the language we store the invariant name ant not its display name.
                    invariantValue = m_NamedParameter.Description.StandardValues.FirstOrDefault(a => a.DisplayName == displayText)?.Value;
                    return true;
                }
                else
                {
                    if (m_NamedParameter.Description.Converter == null)
                    {
                        invariantValue = displayText;
                        return true;
                    }
                    else
                    {
                        // Input is parsed in the current culture and written back in the invariant
                        // culture. For example, with a German UI and a decimal converter, "1,5" is
                        // stored as "1.5", so the stored value does not depend on the UI language.
                        object converted = m_NamedParameter.Description.Converter.ConvertFromString(null, System.Globalization.CultureInfo.CurrentCulture, displayText);
                        if (converted == null)
                            return false;
                        invariantValue = m_NamedParameter.Description.Converter.ConvertToString(null, System.Globalization.CultureInfo.InvariantCulture, converted);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A key that will be used to encrpyt passwords.
        /// </summary>
        private static readonly string m_PasswordSymetricKey = Convert.ToBase64String(Encoding.UTF8.GetBytes("PASSWORD_KEY_PLACEHOLDER"));
    }
}
