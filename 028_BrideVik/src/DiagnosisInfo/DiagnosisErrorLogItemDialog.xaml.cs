/*
 * Shows two error-log list panels in one window, one for active errors and one for archived
 * errors. The constructor wires each panel to its own context, sets the archived group header and
 * subscribes to the optional close-support object, so the window closes on its close button or on
 * CloseRequest. OnClosed removes that subscription again. A warning panel is shown only while the
 * active list has entries, and the active panel's confirm click is forwarded to the active
 * context.
 */
using System;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.DiagnosisInfo
{
	/// <summary>
	/// Interaction logic for DiagnosisErrorLogItemDialog.xaml
	/// </summary>
	public partial class DiagnosisErrorLogItemDialog
	{
		private readonly IDiagnosisInfoDialogCloseSupport m_CloseSupport;

		public DiagnosisErrorLogItemDialog([NotNull] IDiagnosisErrorLogItemDialogContext activeErrorscontext, [NotNull] IDiagnosisErrorLogItemDialogContext archivedErrorsContext, IDiagnosisInfoDialogCloseSupport closeSupport, IMultiLanguageText alternativeTitleText = null)
		{
			// Only the active context is kept as a field, because confirming errors is the only
			// later call this dialog makes on a context.
			m_ActiveErrorsContext = activeErrorscontext ?? throw new ArgumentNullException(nameof(activeErrorscontext));

			InitializeComponent();

			if (alternativeTitleText != null)
			{
				alternativeTitleText.BindToProperty(this, TitleProperty);
			}

			ActiveErrorsListPanel.Initialize(activeErrorscontext);
			ArchivedErrorsListPanel.Initialize(archivedErrorsContext);

			// The 500 passed here is the same count at which the list panel trims its archived
			// items.
			TextService.UiInstance.GetParametrizedText("SharedControls.DiagnosisErrorLogItemDialog.ArchivedErrors.Entries", new object[] { 500 })
			           .BindToProperty(ArchivedErrorsListGroupBox, ExtendedGroupBox.HeaderTextProperty);

			m_CloseSupport = closeSupport;
			if (m_CloseSupport != null)
			{
				m_CloseSupport.CloseRequest += M_CloseSupport_CloseRequest;
			}

			UpdateVisiblity();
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

		private void ActiveErrorsListPanelListPanel_OnEntriesCountChanged(object sender, EventArgs e)
		{
			UpdateVisiblity();
		}

		private void UpdateVisiblity()
		{
			// Re-evaluated at construction and whenever the active panel reports a changed entry
			// count, so the warning tracks the active list without polling.
			WarningPanel.Visibility = ActiveErrorsListPanel.EntriesCount > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
		}

		private readonly IDiagnosisErrorLogItemDialogContext m_ActiveErrorsContext;

		private void ActiveErrorsListPanel_OnConfirmClicked(object sender, EventArgs e)
		{
			m_ActiveErrorsContext.ConfirmActiveSystemErrrors(this);
		}
	}
}
