/*
 * Code-behind for a WPF panel that lets the user view and edit message settings for one
 * application, identified by a GUID string. Initialize must run before any button is used: it
 * stores the GUID and builds the state connector used by the diagnosis button. The email and CSV
 * handlers share one pattern: read the current settings and supported languages from the
 * configuration service, show a modal dialog owned by the hosting window, and write back only when
 * the dialog confirms. Any service failure is traced and shown as a critical error.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.UI.Dialogs;
using BrideVik.DiagnosisInfo;

namespace BrideVik.ApplicationServer.UI.UserControls
{
	public partial class MessagesPanel : UserControl
	{
		/// <summary>
		/// Assigned only in Initialize, so clicking the diagnosis button before Initialize
		/// dereferences null.
		/// </summary>
		private MessageSystemStateConnector m_MessageSystemStateConnector;

		/// <summary>
		/// Null until Initialize, then passed to every configuration call and dialog in this panel.
		/// </summary>
		private string ApplicationGuid { get; set; }

		public MessagesPanel()
		{
			InitializeComponent();
		}

		public void Initialize([NotNull] string applicationGuid, [NotNull] IDiagnosisInfoDialogCloseSupport closeSupport)
		{
			// closeSupport is checked first, so when both arguments are null the exception names
			// closeSupport.
			if (closeSupport == null)
			{
				throw new ArgumentNullException("closeSupport");
			}
			ApplicationGuid = applicationGuid ?? throw new ArgumentNullException("applicationGuid");
			m_MessageSystemStateConnector = new MessageSystemStateConnector(applicationGuid, closeSupport);
		}

		private void EmailsButton_OnClick(object sender, RoutedEventArgs e)
		{
			MessageEmailsSettingsData messageEmailsSettings;
			LanguageInfo[] supportedLanguages;
			// Both reads share one try block, so if either fails the method returns before any
			// dialog opens.
			try
			{
				messageEmailsSettings = App.ApplicationConfigurationService.GetMessageEmailsSettings(ApplicationGuid);
				supportedLanguages = App.ApplicationConfigurationService.GetSupportedLanguages(ApplicationGuid);
			}
			catch (Exception ex)
			{
				AppTracer.WriteLine(ex, "EmailsButton_OnClick", "C:\\Work\\Projekte\\BrideVik\\ue_internal\\BrideVik.ApplicationServer.UI\\UserControls\\_ApplicationPanel\\MessagesPanel.xaml.cs", 63);
				FeedbackDialog.ShowCriticalErrorMessage("Error", ex.Message);
				return;
			}
			ManageMessageEmailsDialog manageMessageEmailsDialog = new ManageMessageEmailsDialog(ApplicationGuid, messageEmailsSettings, supportedLanguages)
			{
				Owner = Window.GetWindow(this)
			};
			// ShowDialog returns a nullable bool, and GetValueOrDefault treats null the same as
			// false, so only an explicit true saves.
			if (manageMessageEmailsDialog.ShowDialog().GetValueOrDefault())
			{
				try
				{
					// A failure here is reported after the dialog has already closed, so the
					// values the user entered are not kept anywhere.
					App.ApplicationConfigurationService.SetMessageEmailsSettings(ApplicationGuid, manageMessageEmailsDialog.EnteredEmailsSettings);
				}
				catch (Exception ex)
				{
					AppTracer.WriteLine(ex, "EmailsButton_OnClick", "C:\\Work\\Projekte\\BrideVik\\ue_internal\\BrideVik.ApplicationServer.UI\\UserControls\\_ApplicationPanel\\MessagesPanel.xaml.cs", 81);
					FeedbackDialog.ShowCriticalErrorMessage("Error", ex.Message);
				}
			}
		}

		private void MessagesButton_OnClick(object sender, RoutedEventArgs e)
		{
			// The archive dialog gets only the GUID, and its result is ignored because nothing is
			// written back here.
			Window dialog = new ManageMessageArchiveDialog(ApplicationGuid)
			{
				Owner = Window.GetWindow(this)
			};
			dialog.ShowDialog();
		}

		private void CsvFilesButton_OnClick(object sender, RoutedEventArgs e)
		{
			MessageCsvCultureSettingsData messageCsvCultureSettings;
			LanguageInfo[] supportedLanguages;
			try
			{
				messageCsvCultureSettings = App.ApplicationConfigurationService.GetMessageCsvCultureSettings(ApplicationGuid);
				supportedLanguages = App.ApplicationConfigurationService.GetSupportedLanguages(ApplicationGuid);
			}
			catch (Exception ex)
			{
				AppTracer.WriteLine(ex, "CsvFilesButton_OnClick", "C:\\Work\\Projekte\\BrideVik\\ue_internal\\BrideVik.ApplicationServer.UI\\UserControls\\_ApplicationPanel\\MessagesPanel.xaml.cs", 106);
				FeedbackDialog.ShowCriticalErrorMessage("Error", ex.Message);
				return;
			}
			ManageMessageCsvFilesDialog manageMessageCsvFilesDialog = new ManageMessageCsvFilesDialog(messageCsvCultureSettings, supportedLanguages, ApplicationGuid)
			{
				Owner = Window.GetWindow(this)
			};
			if (manageMessageCsvFilesDialog.ShowDialog().GetValueOrDefault())
			{
				// Unlike the email handler, this builds a new settings object from the dialog's
				// two selected values, so any other property of MessageCsvCultureSettingsData
				// keeps its default value.
				MessageCsvCultureSettingsData enteredCultureSettings = new MessageCsvCultureSettingsData
				{
					IsLocalCultureEnabled = manageMessageCsvFilesDialog.SelectedIsLocalCultureEnabled,
					LanguageId = manageMessageCsvFilesDialog.SelectedLanguageId
				};
				try
				{
					App.ApplicationConfigurationService.SetMessageCsvCultureSettings(ApplicationGuid, enteredCultureSettings);
				}
				catch (Exception ex)
				{
					AppTracer.WriteLine(ex, "CsvFilesButton_OnClick", "C:\\Work\\Projekte\\BrideVik\\ue_internal\\BrideVik.ApplicationServer.UI\\UserControls\\_ApplicationPanel\\MessagesPanel.xaml.cs", 131);
					FeedbackDialog.ShowCriticalErrorMessage("Error", ex.Message);
				}
			}
		}

		private void ShowDiagnosisDetailsButton_OnClick(object sender, RoutedEventArgs e)
		{
			// The panel passes itself to the connector, which opens the details dialog.
			m_MessageSystemStateConnector.ShowDetailsDialog(this);
		}
	}
}
