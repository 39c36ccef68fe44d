/*
 * Lets the user choose whether recording CSV files use the local or the invariant culture. The
 * constructor checks one of two radio buttons from RecordingCsvCultureSettingsData, and after the
 * dialog closes the caller reads SelectedIsLocalCultureEnabled. Checking either button marks the
 * dialog dirty and enables Apply. The Loaded handler clears that flag once, so the button set in
 * the constructor does not enable Apply on its own. Apply closes with DialogResult true without
 * further checks.
 */
using System;
using System.Windows;
using BrideVik.Web.ApiClient;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using System.Windows.Controls;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for ManageRecordingCsvFilesDialog.xaml
	/// </summary>
	public partial class ManageRecordingCsvFilesDialog : AppManagerDialogWindow
	{

		/// <summary>
		/// True only when the local button is checked; an unset IsChecked counts as false, meaning
		/// invariant.
		/// </summary>
		public bool SelectedIsLocalCultureEnabled => localRadioButton.IsChecked.GetValueOrDefault();
		private readonly string m_ApplicationGuid;

		private bool m_IsDirty;

		public ManageRecordingCsvFilesDialog(RecordingCsvCultureSettingsData csvCultureSettingsData, string applicationId)
		{
			if (csvCultureSettingsData == null)
			{
				throw new ArgumentNullException(nameof(csvCultureSettingsData));
			}
			if (applicationId == null)
			{
				throw new ArgumentNullException(nameof(applicationId));
			}

			InitializeComponent();

			m_ApplicationGuid = applicationId;

			if (csvCultureSettingsData.IsLocalCultureEnabled)
			{
				localRadioButton.IsChecked = true;
			}
			else
			{
				invariantRadioButton.IsChecked = true;
			}
		

			Loaded += ManageMessageCsvFilesDialog_Loaded;
		}

		private void ManageMessageCsvFilesDialog_Loaded(object sender, RoutedEventArgs e)
		{
			Loaded -= ManageMessageCsvFilesDialog_Loaded;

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

			DialogResult = true;
			Close();
		}

		private void LocalRadioButton_OnChecked(object sender, RoutedEventArgs e)
		{
			SetIsDirty(true);
		}

		private void InvariantRadioButton_OnChecked(object sender, RoutedEventArgs e)
		{
			SetIsDirty(true);
		}

		private void SetIsDirty(bool newIsDirty)
		{
			m_IsDirty = newIsDirty;
			applyButton.IsEnabled = m_IsDirty;
		}
	}
}
