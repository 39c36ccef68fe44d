/*
 * Asks the user for an application name that passes ObjectNameValidationRule and is not already in
 * use. The name lives in the AppName dependency property. On load the text box is bound to it with
 * the validation rule, and every text change re-runs the rule to enable or disable Apply. Apply
 * validates again, then asks the common configuration service for a unique name and accepts only
 * when that name equals the typed text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BrideVik.ApplicationServer.Standard;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for UniqueAppNameDialog.xaml
	/// </summary>
	public partial class UniqueAppNameDialog : AppManagerDialogWindow
	{
        /// <summary>
        /// Holds the name shown in the text box; it starts null and is set from the constructor
        /// argument.
        /// </summary>
        public static readonly DependencyProperty AppNameProperty =
            DependencyProperty.Register("AppName", typeof(string), typeof(UniqueAppNameDialog),
                new PropertyMetadata(null));

        public string AppName
        {
            get { return (string)GetValue(AppNameProperty); }
            set { SetValue(AppNameProperty, value); }
        }

		public UniqueAppNameDialog(string defaultAppName)
		{
			InitializeComponent();
            
            Loaded += UniqueAppNameDialog_Loaded;

            // Set after InitializeComponent; the binding created on load pushes this value into
            // the text box.
            AppName = defaultAppName;
        }

        void UniqueAppNameDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= UniqueAppNameDialog_Loaded;

            this.HideMinimizeAndMaximizeButtons();

            AddNameValidation();
            UpdateApplyButton();
        }

        private void AddNameValidation()
        {
            // Any existing binding on the text box's Text is removed first, so the validated
            // binding below is the only one.
            BindingOperations.ClearBinding(appNameTextBox, TextBox.TextProperty);

            var binding = new Binding()
            {
                Source = this,
                Path = new PropertyPath("AppName"),
            };

            binding.ValidationRules.Add(new ObjectNameValidationRule());
            // PropertyChanged makes validation and the source update run on every keystroke
            // instead of on focus loss.
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            
            // UpdateTarget copies the current AppName into the text box immediately.
            appNameTextBox.SetBinding(TextBox.TextProperty, binding).UpdateTarget();
        }

		private void CancelButton_OnClick(object sender, RoutedEventArgs e)
		{
            DialogResult = false;
		}

		private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
		{
            // The text is checked again here because the button state is refreshed only on text
            // changes.
            if(!new ObjectNameValidationRule().Validate(appNameTextBox.Text, System.Globalization.CultureInfo.CurrentCulture).IsValid)
            {
                appNameTextBox.Focus();
                return;
            }

            try
            {
                var newAppName = App.CommonConfigurationService.GetUniqueApplicationName(appNameTextBox.Text);

                // A result that differs from the typed text is treated as the name being in use,
                // so the dialog stays open.
                if (newAppName != appNameTextBox.Text)
                {
                    FeedbackDialog.ShowCriticalErrorMessage(Title, TextService.UiInstance.GetString("SetUniqueAppName.Feedback.AppNameAlreadyInUse"), this);
                    appNameTextBox.Focus();
                    return;
                }
            }
            catch(Exception extException)
            {
                FeedbackDialog.ShowCriticalErrorMessage(Title, extException.Message, this);
                return;
            }

			DialogResult = true;
		}

        private void AppNameTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateApplyButton();
        }

        private void UpdateApplyButton()
        {
            // This reads the text box rather than AppName, because a binding that fails validation
            // leaves AppName holding the last valid value.
            var validationResult = new ObjectNameValidationRule().Validate(appNameTextBox.Text, System.Globalization.CultureInfo.CurrentCulture);
            applyButton.IsEnabled = validationResult.IsValid;
        }
	}
}
