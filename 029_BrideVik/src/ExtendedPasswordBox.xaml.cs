/*
 * Wraps a PasswordBox so its password can be bound through a Text dependency property, which binds
 * two-way by default. Typing in the inner box raises PasswordChanged and copies the password into
 * Text. A change to Text, such as one from a binding, is written back into the box. Two flags stop
 * each side from echoing the other's update. Focus on the control is passed to the inner box, and
 * TryApplyValue only raises TakeoverRequested.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BrideVik
{
    public partial class ExtendedPasswordBox : UserControl, IValueInputBox
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
           "Text",
           typeof(string),
           typeof(ExtendedPasswordBox),
           new FrameworkPropertyMetadata(
               string.Empty,
               FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
               new PropertyChangedCallback(OnTextPropertyChanged)));

        /// <summary>
        /// Runs on every Text change, including those made from the inner box. A null value is
        /// turned into an empty string before it reaches the box.
        /// </summary>
        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ExtendedPasswordBox)d;
            control.SyncPasswordBoxFromTextDp(e.NewValue as string ?? string.Empty);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public PasswordBox InnerPasswordBox => passwordBox;

        public event EventHandler TakeoverRequested;

        public event EventHandler PasswordChanged;

        public string Password
        {
            get { return passwordBox.Password; }
            set { passwordBox.Password = value; }
        }

        /// <summary>
        /// These are set only inside try/finally blocks, so they are cleared even if a handler
        /// throws. Each sync path checks the other's flag to avoid an endless loop.
        /// </summary>
        private bool _isUpdatingFromPasswordBox = false;
        private bool _isUpdatingFromTextDp = false;

        public ExtendedPasswordBox()
        {
            InitializeComponent();

            passwordBox.Padding = new Thickness(2, 2, 2, 1);

            // Forward the PasswordChanged event to the parent.
            passwordBox.PasswordChanged += PasswordBox_PasswordChanged;

            // We need to handle GotFocus on the parent control (ExtendedPasswordBox) to focus the PasswordBox.
            GotFocus += ExtendedPasswordBox_GotFocus;
        }
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Raised for every change, including ones pushed in from Text, before the guard below
            // is checked.
            PasswordChanged?.Invoke(this, EventArgs.Empty);

            // Only sync back if not being driven by TextDP updates
            if (!_isUpdatingFromTextDp)
            {
                try
                {
                    _isUpdatingFromPasswordBox = true;
                    string currentPassword = passwordBox.Password ?? string.Empty;
                    if (Text != currentPassword)
                    {
                        // SetCurrentValue keeps any binding on Text in place, where SetValue would
                        // replace it with a local value.
                        SetCurrentValue(TextProperty, currentPassword);
                    }
                }
                finally
                {
                    _isUpdatingFromPasswordBox = false;
                }
            }
        }
        private void ExtendedPasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Defer focusing the inner PasswordBox to the next dispatcher cycle, then select its content.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
            {
                passwordBox.Focus();
                // Selecting everything means the next keystroke replaces the whole stored
                // password.
                passwordBox.SelectAll();
            }));
        }

        private void SyncPasswordBoxFromTextDp(string newText)
        {
            // Skips the update when the change came from the box, since the box already holds this
            // text.
            if (_isUpdatingFromPasswordBox)
                return;

            try
            {
                _isUpdatingFromTextDp = true;
                // The comparison avoids a needless assignment that would raise PasswordChanged
                // again.
                if (passwordBox.Password != newText)
                {
                    passwordBox.Password = newText;
                }
            }
            finally
            {
                _isUpdatingFromTextDp = false;
            }
        }

        public void TryApplyValue()
        {
            // Does nothing when no handler is attached.
            if (TakeoverRequested != null)
            {
                TakeoverRequested(this, EventArgs.Empty);
            }
        }
    }
}
