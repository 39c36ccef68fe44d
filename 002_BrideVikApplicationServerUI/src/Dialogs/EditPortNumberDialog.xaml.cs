/*
 * Shows a port number for editing and returns the parsed value through NewPortNumber when the user
 * applies. The find-free button asks the common configuration service for a free TCP port on the
 * server's local address and writes it into the text box.
 */
using System.Globalization;
using System.ServiceModel;
using System.Windows;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
	public partial class EditPortNumberDialog : AppManagerDialogWindow
	{
		#region Properties

		public int NewPortNumber
		{
			get;
			private set;
		}
		#endregion

		#region Construction

		public EditPortNumberDialog(int portNumber)
		{
			InitializeComponent();

			Loaded += EditPortNumberDialog_Loaded;

			// Formatted with the current culture, the same culture ApplyButton_OnClick uses to
			// parse it back.
			portNumberTextBox.Text = portNumber.ToString(CultureInfo.CurrentCulture);
		}
		#endregion

		#region Event handling

		void EditPortNumberDialog_Loaded(object sender, RoutedEventArgs e)
		{
			Loaded -= EditPortNumberDialog_Loaded;

			//////  make sure that you can't resize this window by maximizing and minimizing it

			WindowExtensions.HideMinimizeAndMaximizeButtons(window: this);
		}

		void CancelButton_OnClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
            Close();
		}

		void ApplyButton_OnClick(object sender, RoutedEventArgs e)
		{
			int newPortNumber;

			// NumberStyles.Any also accepts group separators and surrounding whitespace, so
			// "8,080" in an English culture parses to 8080. Text that does not parse keeps the
			// dialog open and refocuses the box.
			if(!int.TryParse(portNumberTextBox.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out newPortNumber))
			{
				var caption = base.Title;

				var text = TextService.UiInstance.GetString("EditPort.Feedback.InvalidPort");
				
				FeedbackDialog.ShowCriticalErrorMessage(caption, text, owner: this);
				
				portNumberTextBox.Focus();

				return;
			}

			this.NewPortNumber = newPortNumber;

			this.DialogResult = true;
		}

		void FindFreeButton_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				var addressInfo = App.CommonConfigurationService.GetServerAddressInfo();

				var ipAddress = addressInfo?.LocalIpAddress;

				// Without a local IP address no port can be searched, so an error is shown and the
				// box is left unchanged.
				if(string.IsNullOrEmpty(ipAddress))
				{
					var noIpAddressTitle = TextService.UiInstance.GetString("EditPort.Feedback.NoLocalAddressAvailable");
					
					FeedbackDialog.ShowCriticalErrorMessage(this.Title, noIpAddressTitle);
					
					return;
				}

				var freePortNumber = App.CommonConfigurationService.GetFreeTcpPort(ipAddress);

				// A null result, or a CommunicationException from the service, leaves the current
				// port text as it is.
				if(freePortNumber != null)
				{
					portNumberTextBox.Text = freePortNumber.Value.ToString(CultureInfo.CurrentCulture);
				}
			}
			catch(CommunicationException)
			{
			}
		}
		#endregion
	}
}
