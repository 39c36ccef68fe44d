/*
 * Edits the public host address and returns it through NewPublicAddress when the user applies.
 */
using System;
using System.Windows;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
	public partial class PublicAddressDialog : AppManagerDialogWindow
	{
		#region Properties

		public string NewPublicAddress
		{
			get;
			private set;
		}
		#endregion

		#region Construction

		public PublicAddressDialog(string currentPublicAddress)
		{
			InitializeComponent();

			Loaded += EditExternalIpAddressDialog_Loaded;

			ipAddressTextBox.Text = currentPublicAddress;
		}
		#endregion

		#region Event handling

		void EditExternalIpAddressDialog_Loaded(object sender, RoutedEventArgs e)
		{
			Loaded -= EditExternalIpAddressDialog_Loaded;

			//////  make sure that you can't resize this window by maximizing and minimizing it

			WindowExtensions.HideMinimizeAndMaximizeButtons(window: this);
		}

		void CancelButton_OnClick(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		void ApplyButton_OnClick(object sender, RoutedEventArgs e)
		{
			var uriType = Uri.CheckHostName(ipAddressTextBox.Text);

			// Empty text skips the check and is accepted, so NewPublicAddress can be an empty
			// string; any other Unknown result keeps the dialog open.
			if(!string.IsNullOrEmpty(ipAddressTextBox.Text) && uriType == UriHostNameType.Unknown)
			{
				var caption = base.Title;
				
				var text = TextService.UiInstance.GetString("EditExternalIp.Feedback.InvalidIpAddress");
				
				FeedbackDialog.ShowCriticalErrorMessage(caption, text, owner: this);
			
				return;
			}

			this.NewPublicAddress = ipAddressTextBox.Text;

			this.DialogResult = true;
		}
		#endregion
	}
}
