/*
 * Shows a diagnosis info panel filled from a context, with a bound title, a close button and an
 * optional reset button. The window also closes when the optional close-support object raises
 * CloseRequest. That subscription is removed in OnClosed, so the source no longer holds a handler
 * on the closed window.
 */
using System;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.DiagnosisInfo
{
	/// <summary>
	/// Interaction logic for DiagnosisInfoDialog.xaml
	/// </summary>
	public partial class DiagnosisInfoDialog
	{
		private readonly IDiagnosisInfoDialogContext m_DiagnosisInfoDialogContext;
		private readonly IDiagnosisInfoDialogCloseSupport m_CloseSupport;

		public DiagnosisInfoDialog([NotNull] IDiagnosisInfoDialogContext diagnosisInfoDialogContext, IDiagnosisInfoDialogCloseSupport closeSupport, [NotNull] IMultiLanguageText dialogTitle, bool ignoreReset = false)
		{
			if (diagnosisInfoDialogContext == null)
			{
				throw new ArgumentNullException(nameof(diagnosisInfoDialogContext));
			}

			if (dialogTitle == null)
			{
				throw new ArgumentNullException(nameof(dialogTitle));
			}

			m_DiagnosisInfoDialogContext = diagnosisInfoDialogContext;

			InitializeComponent();

			// With ignoreReset the reset button is hidden, so this window offers no way to clear
			// the context.
			if (ignoreReset)
			{
				ResetButton.Visibility = System.Windows.Visibility.Collapsed;
			}

			// The panel receives the items read from the context once, here in the constructor.
			DiagnosisInfoPanel.Initialize(diagnosisInfoDialogContext, diagnosisInfoDialogContext.GetListItems());

			dialogTitle.BindToProperty(this, TitleProperty);

			m_CloseSupport = closeSupport;
			if (m_CloseSupport != null)
			{
				m_CloseSupport.CloseRequest += M_CloseSupport_CloseRequest;
			}
		}

		/// <inheritdoc />
		protected override void OnClosed(EventArgs e)
		{
			if (m_CloseSupport != null)
			{
				m_CloseSupport.CloseRequest -= M_CloseSupport_CloseRequest;
			}
			base.OnClosed(e);
		}

		private void M_CloseSupport_CloseRequest(object sender, EventArgs e)
		{
			Close();
		}

		private void CloseButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
		{
			Close();
		}

		private void ResetButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
		{
			// The context is cleared only when the user answers Yes; the confirmation text
			// includes the context's display object name.
			if (FeedbackDialog.ShowQuestionMessage(TextService.GetUiInstanceString("SharedControls.DiagnosisInfoDialog.Reset"), TextService.GetUiInstanceString("SharedControls.DiagnosisInfoDialog.ConfirmReset", m_DiagnosisInfoDialogContext.DisplayObjectName.Text)) == QuestionResult.Yes)
			{
				m_DiagnosisInfoDialogContext.Clear();
			}
		}
	}
}
