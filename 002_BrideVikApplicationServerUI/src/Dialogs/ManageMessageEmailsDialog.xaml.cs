/*
 * Edits the SMTP settings, subject, language and recipient list used for one application's message
 * e-mails. The constructor copies a MessageEmailsSettingsData into the controls and wraps each
 * recipient in an EmailViewModel, held in an observable collection bound to the grid. Changes to
 * text, password, SSL, language or the recipient list mark the dialog dirty, which enables Apply.
 * The Loaded handler clears that flag once, so values filled in during construction leave Apply
 * disabled. Apply and Test both validate first, and EnteredEmailsSettings and the test send each
 * build a fresh settings object from the current controls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BrideVik.Web.ApiClient;
using System.Globalization;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for ManageMessageEmailsDialog.xaml
	/// </summary>
	public partial class ManageMessageEmailsDialog : AppManagerDialogWindow
	{
		/// <summary>
		/// One grid row per recipient, with a display role and a stored role kept apart, and an Id
		/// taken from a counter shared by every instance.
		/// </summary>
		public class EmailViewModel
		{
			/// <summary>
			/// Shared across all dialogs in the process, so Ids keep rising between dialog
			/// instances.
			/// </summary>
			private static int m_NextId;

			public int Id { get; }

			public string EmailAddress { get; }

			public string UserRole { get; }

			/// <summary>
			/// The role exactly as given, possibly null or empty; this one is written back when
			/// settings are built, so the placeholder text is never saved.
			/// </summary>
			internal string StoredUserRole { get; }

			public EmailViewModel(string emailAddress, string userRole)
			{
				EmailAddress = emailAddress;
				StoredUserRole = userRole;

				// Null or empty roles are shown as a localized placeholder in angle brackets,
				// while the original role is what later goes back into the saved settings.
				if (String.IsNullOrEmpty(userRole))
				{
					UserRole = "<" + TextService.GetUiInstanceString("ManageMessageEmailsDialog.UserRoleNotSet") + ">";
				}
				else
				{
					UserRole = userRole;
				}

				// Incremented before it is read, so the first row ever created gets Id 1 and the
				// next gets 2; removed rows do not free their numbers.
				m_NextId++;
				Id = m_NextId;
			}
		}

		/// <summary>
		/// Application id passed to every configuration service call made here (test send and role
		/// lookup).
		/// </summary>
		private readonly string m_ApplicationGuid;

		private bool m_IsDirty;

		/// <summary>
		/// Rebuilt from the controls on every read, so the caller should read it after ShowDialog
		/// returns true; each read gives a separate object.
		/// </summary>
		public MessageEmailsSettingsData EnteredEmailsSettings => CreateEnteredEmailsSettings();

		private readonly ObservableCollection<EmailViewModel> m_Emails;
		
		/// <summary>
		/// All three arguments are required; data.EmailRecipients is enumerated with Select, so it
		/// must be non-null as well.
		/// </summary>
		public ManageMessageEmailsDialog(string applicationId, MessageEmailsSettingsData data, IEnumerable<LanguageInfo> languages)
		{
			if (applicationId == null)
			{
				throw new ArgumentNullException(nameof(applicationId));
			}
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}
			if (languages == null)
			{
				throw new ArgumentNullException(nameof(languages));
			}

			InitializeComponent();

			m_ApplicationGuid = applicationId;

			smtpHostTextBox.Text = data.SmtpHost;
			// Formatted with the current culture to match the parse in EnsureInputValid and
			// CreateEnteredEmailsSettings.
			portTextBox.Text = data.SmtpPort.ToString(CultureInfo.CurrentCulture);
			isSslEnabledCheckBox.IsChecked = data.SmtpIsSslEnabled;
			userNameTextBox.Text = data.SmtpUserName;
			passwordTextBox.Password = data.SmtpPassword;
			senderEmailAddressTextBox.Text = data.SenderEmailAddress;
			emailSubjectTextBox.Text = data.EmailSubject;
			// An empty stored subject is replaced by the localized default subject.
			if (String.IsNullOrEmpty(emailSubjectTextBox.Text))
			{
				emailSubjectTextBox.Text = TextService.GetUiInstanceString("ManageMessageEmailsDialog.DefaultEmailSubject");
			}

			m_Emails = new ObservableCollection<EmailViewModel>(data.EmailRecipients.Select(a => new EmailViewModel(a.EmailAddress, a.UserRole)));
			emailsDataGrid.ItemsSource = m_Emails;
			// Subscribed after the collection is filled, so the initial recipients do not mark the
			// dialog dirty.
			m_Emails.CollectionChanged += M_Emails_CollectionChanged;

			languageCombobx.ItemsSource = languages;
			languageCombobx.DisplayMemberPath = nameof(LanguageInfo.LanguageName);
			
			// try to pre-select the language from the data
			languageCombobx.SelectedItem = languages.FirstOrDefault(a => a.LanguageId == data.MessageLanguageId);
			
			// otherwise pre-select the first in the list
			if (languageCombobx.SelectedIndex < 0)
			{
				languageCombobx.SelectedIndex = 0;
			}

			Loaded += ManageMessageArchiveDialog_Loaded;

			UpdateButtonStates();
		}

		/// <summary>
		/// Removes itself so it runs only on the first load, then clears the dirty flag so Apply
		/// starts disabled.
		/// </summary>
		private void ManageMessageArchiveDialog_Loaded(object sender, RoutedEventArgs e)
		{
			Loaded -= ManageMessageArchiveDialog_Loaded;

			SetIsDirty(false);

			this.HideMinimizeAndMaximizeButtons();
		}

		private void CancelButton_OnClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
		{
			// On invalid input EnsureInputValid has already shown the message and focused the
			// field, and the dialog stays open.
			if (!EnsureInputValid())
			{
				return;
			}

			DialogResult = true;
			Close();
		}

		private void AddButton_OnClick(object sender, RoutedEventArgs e)
		{
			// Fetched anew on every Add; if the service fails the list is empty, but the add
			// dialog still opens.
			IEnumerable<string> userRoles = GetUserRoles();

			var dlg = new AddEmailDialog(userRoles)
			{
				Owner = GetWindow(this)
			};

			bool dlgResult = dlg.ShowDialog() == true;
			if (dlgResult)
			{
				var newEmailViewModel = new EmailViewModel(dlg.Email, dlg.UserRole);
				m_Emails.Add(newEmailViewModel);
				// Selecting the new row enables Remove and Test through the selection-changed
				// handler.
				emailsDataGrid.SelectedItem = newEmailViewModel;
			}
		}

		private void RemoveButton_OnClick(object sender, RoutedEventArgs e)
		{
			EmailViewModel selectedItem = (EmailViewModel)emailsDataGrid.SelectedItem;
			if (selectedItem != null)
			{
				QuestionResult questionResult = FeedbackDialog.ShowQuestionMessage(TextService.GetUiInstanceString("ManageMessageEmailsDialog.RemoveEmailFeedback.Title"),
					TextService.GetUiInstanceString("ManageMessageEmailsDialog.RemoveEmailFeedback.Message", selectedItem.EmailAddress),
					false, FeedbackType.Warning, this);

				// Only an explicit No cancels; any other answer goes on to remove the row, which
				// marks the dialog dirty through CollectionChanged.
				if (questionResult == QuestionResult.No)
				{
					return;
				}

				m_Emails.Remove(selectedItem);
			}
		}


		private void TestButton_OnClick(object sender, RoutedEventArgs e)
		{
			EmailViewModel selectedMail = (EmailViewModel)emailsDataGrid.SelectedItem;
			// Validation runs before the selection check, so validation errors are shown even with
			// no row selected.
			if (EnsureInputValid() && selectedMail != null)
			{
				string failedReason;
				try
				{
					// Sends with the unsaved settings as currently entered, to the selected
					// address.
					failedReason = App.ApplicationConfigurationService.TestSendMessageEmail(m_ApplicationGuid, CreateEnteredEmailsSettings(), selectedMail.EmailAddress);
				}
				catch (Exception ex)
				{
					failedReason = ex.Message;
				}
				
				// A null or empty reason counts as success; a thrown exception's message is
				// treated as the failure reason.
				IMultiLanguageText message = String.IsNullOrEmpty(failedReason)
					? TextService.GetUiText("ManageMessageEmailsDialog.TestFeedback.Succeeded")
					: TextService.UiInstance.GetParametrizedText("ManageMessageEmailsDialog.TestFeedback.Failed", failedReason);

				FeedbackDialog.ShowMessage(TextService.GetUiInstanceString("ManageMessageEmailsDialog.TestFeedback.Test"), message.Text, String.IsNullOrEmpty(failedReason) ? FeedbackType.Info : FeedbackType.Error, this);
			}
		}

		/// <summary>
		/// Every change handler goes through here, keeping m_IsDirty and Apply's enabled state in
		/// step.
		/// </summary>
		private void SetIsDirty(bool newIsDirty)
		{
			m_IsDirty = newIsDirty;
			applyButton.IsEnabled = m_IsDirty;
		}

		private void TextBox_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			SetIsDirty(true);
		}

		private void IsSslEnabledCheckBox_OnChecked(object sender, RoutedEventArgs e)
		{
			SetIsDirty(true);
		}

		private void IsSslEnabledCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
		{
			SetIsDirty(true);
		}

		private void PasswordTextBox_OnPasswordChanged(object sender, EventArgs e)
		{
			SetIsDirty(true);
		}

		/// <summary>
		/// Remove and Test both act on the selected row, so both depend only on whether a row is
		/// selected.
		/// </summary>
		private void UpdateButtonStates()
		{
			removeButton.IsEnabled = emailsDataGrid.SelectedIndex >= 0;
			testButton.IsEnabled = emailsDataGrid.SelectedIndex >= 0;
		}

		private void EmailsDataGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateButtonStates();
		}

		private void M_Emails_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			SetIsDirty(true);
		}

		private bool EnsureInputValid()
		{
			int tmpDummy;
			// NumberStyles.Any with the current culture accepts group separators and surrounding
			// spaces, e.g. "1,025" in an English culture parses as 1025.
			bool isValidNumber = Int32.TryParse(portTextBox.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out tmpDummy);
			if (!isValidNumber)
			{
				string fieldName = TextService.UiInstance.GetString("ManageMessageEmailsDialog.Port");
				FeedbackDialog.ShowCriticalErrorMessage(Title, TextService.UiInstance.GetString("ManageMessageEmailsDialog.ValidationFeedback.InvalidInput", fieldName), this);
				portTextBox.Focus();
				return false;
			}

			// Checked in this order; the first empty field is reported and focused. The property
			// name is passed as the field name in the message.
			var requiredFields = new []
			{
				Tuple.Create(smtpHostTextBox, nameof(MessageEmailsSettingsData.SmtpHost)),
				Tuple.Create(userNameTextBox, nameof(MessageEmailsSettingsData.SmtpUserName)),
				Tuple.Create(senderEmailAddressTextBox, nameof(MessageEmailsSettingsData.SenderEmailAddress)),
				Tuple.Create(emailSubjectTextBox, nameof(MessageEmailsSettingsData.EmailSubject)),
			};

			foreach (var pair in requiredFields)
			{
				if (String.IsNullOrEmpty(pair.Item1.Text))
				{
					FeedbackDialog.ShowCriticalErrorMessage(Title, TextService.UiInstance.GetString("ManageMessageEmailsDialog.ValidationFeedback.InvalidInput", pair.Item2), this);
					pair.Item1.Focus();
					return false;
				}
			}

			return true;
		}

		private MessageEmailsSettingsData CreateEnteredEmailsSettings()
		{
			// The parse result is ignored, so unparsable text gives port 0; validation normally
			// runs before this.
			int.TryParse(portTextBox.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out int port);

			var enteredSettings = new MessageEmailsSettingsData
			{
				SmtpHost = smtpHostTextBox.Text,
				SmtpPort = port,
				SmtpIsSslEnabled = isSslEnabledCheckBox.IsChecked.GetValueOrDefault(),
				SmtpUserName = userNameTextBox.Text,
				SmtpPassword = passwordTextBox.Password,
				SenderEmailAddress = senderEmailAddressTextBox.Text,
				MessageLanguageId = ((LanguageInfo)languageCombobx.SelectedItem)?.LanguageId,
				EmailRecipients = m_Emails.Select(a => new MessageEmailRecipientData { EmailAddress = a.EmailAddress, UserRole = a.StoredUserRole }).ToArray(),
				EmailSubject = emailSubjectTextBox.Text
			};
			return enteredSettings;
		}

		private void LanguageCombobx_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SetIsDirty(true);
		}

		/// <summary>
		/// Failures are traced and replaced with an empty array, so callers still get a list.
		/// </summary>
		private IEnumerable<string> GetUserRoles()
		{
			string[] roles = null;
			try
			{
				roles = App.ApplicationConfigurationService.GetAllUserRoles(m_ApplicationGuid);
			}

			catch (Exception ex)
			{
				AppTracer.WriteLine(ex);
				roles = new string[0];
			}


			return roles;
		}
	}
}
