/*
 * Shows the state of each communication setup and lets the user reinstall one setup or all of
 * them. UpdateControls reads the gateway operation mode from the configuration service. In Relay
 * mode it shows the messaging service panel; otherwise it fills the grid with one model per setup
 * state. The install handlers ask for confirmation and pass a function that starts a thread-pool
 * task to TaskExecutionDialog. They then raise UpdateRequested, because the panel does not reload
 * its own states after an install.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.UI.Dialogs;
using BrideVik.ApplicationServer.UI.ViewModel;
using BrideVik.TaskExecution;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.UI.UserControls;

public partial class CommunicationSetupStatesPanel : UserControl
{
    /// <summary>
    /// Raised after an install dialog returns, whatever the outcome, so a listener can call
    /// UpdateControls again.
    /// </summary>
    public event EventHandler UpdateRequested;

    public CommunicationSetupStatesPanel()
    {
        InitializeComponent();

        // States are first loaded when the control is loaded, not during construction.
        Loaded += (sender, args) =>
        {
            UpdateControls();
        };

        setupStatesDataGrid.SelectionChanged += setupStatesDataGrid_SelectionChanged;
        // Leaves the install button disabled at start, since no row is selected yet.
        UpdateButtons();
    }

    #region public methods

    public void UpdateControls()
    {
        // The null pass is made before the fetch, so if fetching throws, the grid shows empty
        // rather than stale rows; the second pass then fills it.
        UpdateControls(null);

        IEnumerable<CommunicationSetupState> states = null; 
        // A failed fetch is ignored, so states stays null and the grid stays empty.
        try
        {
            states = App.CommonConfigurationService.GetCommunicationSetupStates();
        }
        catch (Exception)
        {
        }
        UpdateControls(states);
    }

    #endregion

    #region private methods and event handlers

    /// <summary>
    /// If the gateway mode cannot be read, the method returns after tracing and changes neither
    /// visibility nor the grid; a null states list empties the grid.
    /// </summary>
    private void UpdateControls(IEnumerable<CommunicationSetupState> states)
    {
        // handle gateway mode
        GatewayOperationMode gatewayOperationMode;
        try
        {
            gatewayOperationMode = App.CommonConfigurationService.GetGatewayOperationMode();
        }
        catch (Exception ex)
        {
            AppTracer.WriteLine(ex);
            return;
        }

        if (gatewayOperationMode == GatewayOperationMode.Relay)
        {
            messagingServicePanel.Visibility = Visibility.Visible;
            ipAddressesPanel.Visibility = Visibility.Collapsed;
        }
        else
        {
            messagingServicePanel.Visibility = Visibility.Collapsed;
            ipAddressesPanel.Visibility = Visibility.Visible;

            if (states == null)
            {
                setupStatesDataGrid.ItemsSource = null;
            }
            else
            {
                // Select is lazy, so the wrapper models are built when the grid enumerates the
                // sequence.
                setupStatesDataGrid.ItemsSource = states.Select(a => new CommunicationSetupStateModel(a));
            }
        }
    }

    private void InstallAllButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Anything but a Yes answer cancels the reinstall.
        if (FeedbackDialog.ShowQuestionMessage(TextService.UiInstance.GetString("CommunicationSetupStates.ReinstallAll"),
            TextService.UiInstance.GetString("CommunicationSetupStates.RepairCommunicationSetupFeedback.RenewCertificate"), true, FeedbackType.Question) != QuestionResult.Yes)
        {
            return;
        }

        // The dialog invokes this function, so the install runs on the thread pool. A Succeeded
        // result maps to a Succeeded task result with localized text, and anything else maps to
        // Error.
        Func<Task<TaskExecutionResult>> executionFunc = () => Task.Run(() =>
        {
            var result = ServerUiUtilities.InstallAllCommunicationSetups();
            var resultText = result.Succeeded ? "CommunicationSetupStates.Succeeded" : "CommunicationSetupStates.Failed";
            return new TaskExecutionResult(result.Succeeded ? TaskExecutionResultType.Succeeded : TaskExecutionResultType.Error, TextService.GetUiText(resultText));
        });

        TaskExecutionDialog.ShowDialog(Window.GetWindow(this),
            TextService.GetUiText("CommunicationSetupStates.ReinstallAll"),
            TextService.GetUiText("CommunicationSetupStates.RepairCommunicationSetupFeedback.Message"),
            executionFunc, CloseButtonType.Close);

        // Raised even if the install failed, so the listener reloads the real states.
        OnUpdateRequested();
    }

    /// <summary>
    /// Reinstalls the setup of the selected row and does nothing when no row is selected.
    /// </summary>
    private void InstallButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (setupStatesDataGrid.SelectedItem == null)
        {
            return;
        }

        // The cast relies on UpdateControls filling the grid only with
        // CommunicationSetupStateModel items.
        var csd = (CommunicationSetupStateModel)setupStatesDataGrid.SelectedItem;
        var setupType = csd.CommunicationSetupState.SetupType;
        var appliedSetupTypes = new List<CommunicationSetupType>();
        appliedSetupTypes.Add(setupType);

        // when repairing the https communication, ask if the certificate may be renewed with the new configuration
        if (csd.CommunicationSetupState.SetupType == CommunicationSetupType.HttpsCertificateBinding)
        {
            if (FeedbackDialog.ShowQuestionMessage(TextService.UiInstance.GetString("CommunicationSetupStates.RepairCommunicationSetupFeedback.Title"),
                TextService.UiInstance.GetString("CommunicationSetupStates.RepairCommunicationSetupFeedback.RenewCertificate"), true, FeedbackType.Question) != QuestionResult.Yes)
            {
                return;
            }

            // Example: selecting HttpsCertificateBinding after a Yes answer installs
            // [HttpsCertificateBinding, HttpNamespaceReservation]. Any other type installs just
            // itself and asks nothing.
            appliedSetupTypes.Add(CommunicationSetupType.HttpNamespaceReservation);
        }

        Func<Task<TaskExecutionResult>> executionFunc = () => Task.Run(() =>
        {
            return ExecuteCommunicationSetup(appliedSetupTypes.ToArray(), CommunicationSetupActionType.Install);
        });

        // show feedback dialog
        TaskExecutionDialog.ShowDialog(Window.GetWindow(this),
            TextService.GetUiText("CommunicationSetupStates.RepairCommunicationSetupFeedback.Title"),
            TextService.GetUiText("CommunicationSetupStates.RepairCommunicationSetupFeedback.Message"),
            executionFunc, CloseButtonType.Close);

        OnUpdateRequested();
    }

    /// <summary>
    /// For Install, it first uninstalls the same types and ignores that result, then runs the
    /// requested action. Only the Succeeded flag of the final result decides the task result. An
    /// exception from either call becomes a failed result, so the task does not fault and the
    /// dialog always gets a result.
    /// </summary>
    private Task<TaskExecutionResult> ExecuteCommunicationSetup(CommunicationSetupType[] setupTypes, CommunicationSetupActionType action)
    {
        return Task.Run(() =>
        {
            ExcecuteCommunicationSetupActionResult actionResult = null;
            try
            {
                if (action == CommunicationSetupActionType.Install)
                {
                    // remove first, repair might fail
                    App.CommonConfigurationService.ExcecuteCommunicationSetups(setupTypes, CommunicationSetupActionType.Uninstall);
                }

                actionResult = App.CommonConfigurationService.ExcecuteCommunicationSetups(setupTypes, action);
            }
            catch (Exception ex)
            {
                // use failure result
                AppTracer.WriteLine(ex);
                actionResult = new ExcecuteCommunicationSetupActionResult
                {
                    ErrorText = ex.Message,
                    Succeeded = false
                };
            }
            var succeeded = actionResult.Succeeded;

            var resultText = succeeded ? "CommunicationSetupStates.Succeeded" : "CommunicationSetupStates.Failed";
            return new TaskExecutionResult(succeeded ? TaskExecutionResultType.Succeeded : TaskExecutionResultType.Error, TextService.GetUiText(resultText));
        });
    }

    private void setupStatesDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateButtons();
    }

    private void UpdateButtons()
    {
        // The install button is enabled exactly while a row is selected.
        installButton.IsEnabled = setupStatesDataGrid.SelectedItem != null;
    }

    private void OnUpdateRequested()
    {
        UpdateRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Reads the client certificate, root certificate and creation settings before opening the
    /// dialog; if any read throws, it traces the error and no dialog opens. Setting Owner ties the
    /// modal dialog to the window that hosts this panel.
    /// </summary>
    private void CertificateButton_OnClick(object sender, RoutedEventArgs e)
    {
        CertificateCreationSettingsData certificateCreationSettings;
        CertificateInfo communicationKeyCertificateInfo;
        CertificateInfo webApiKeyCertificateInfo;
        try
        {
            webApiKeyCertificateInfo = App.CommonConfigurationService.GetCertificateInfo(CertificateType.ClientCertificate);
            communicationKeyCertificateInfo = App.CommonConfigurationService.GetCertificateInfo(CertificateType.RootCertificate);
            certificateCreationSettings = App.CommonConfigurationService.GetCertificateCreationSettings();
        }
        catch (Exception ex)
        {
            AppTracer.WriteLine(ex);
            return;
        }

        var window = new CertificateDialog(certificateCreationSettings, communicationKeyCertificateInfo, webApiKeyCertificateInfo)
        {
            Owner = Window.GetWindow(this)
        };
        window.ShowDialog();
    }

    #endregion
}
