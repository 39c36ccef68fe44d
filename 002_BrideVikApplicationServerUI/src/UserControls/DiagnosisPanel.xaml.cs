/*
 * Runs a reachability diagnosis for the selected installed application and draws the resulting
 * communication area. When the panel becomes visible, it rebuilds the application list, draws the
 * area without states and starts a run. Hiding the panel or choosing another application cancels
 * the current run. Each run creates a CancellationTokenSource with a ten-second timeout and stores
 * it in m_CancellationTokenSource; when it finishes, only the run whose source is still stored may
 * update the controls. A DispatcherTimer hides the feedback text again, and a language change
 * redraws the area from the last stored states.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.UI.CommunicationPartners;
using BrideVik.ApplicationServer.UI.ViewModel;

namespace BrideVik.ApplicationServer.UI.UserControls;

/// <summary>
/// Interaction logic for DiagnosisPanel.xaml
/// </summary>
public partial class DiagnosisPanel : UserControl
{
    public DiagnosisPanel()
    {
        InitializeComponent();

        // Kept so SetAreaFeedback can go back to the default colour when no brush is passed.
        m_DefaultForeground = areaFeedbackTextBlock.Foreground;

        IsVisibleChanged += DiagnosisPanel_IsVisibleChanged;

        // Sizes the area panel to the desired size reported by its layout.
        areaPanel.Layouted += AreaPanel_Layouted;

        // PropertyChangedEventManager holds the handler weakly, and only CurrentLanguage changes
        // reach it.
        PropertyChangedEventManager.AddHandler(TextService.UiInstance, UiInstance_PropertyChanged, nameof(TextService.UiInstance.CurrentLanguage));
    }

    /// <summary>
    /// Redraws from m_LastStates, which is null while a run is in progress, so the area is then
    /// drawn without states.
    /// </summary>
    private void UiInstance_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // update panel when language changed
        UpdateAreaPanel(m_LastStates);
    }

    private void AreaPanel_Layouted(object sender, LayoutedEventArgs e)
    {
        var desiredSize = e.DesiredSize;

        areaPanel.Width = desiredSize.Width;
        areaPanel.Height = desiredSize.Height;
    }

    /// <summary>
    /// StartReachabilityDiagnosisAsync catches its own failures, so awaiting it in this async void
    /// handler does not crash the dispatcher through it.
    /// </summary>
    private async void DiagnosisPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (IsVisible)
        {
            UpdateAppsComboBox();
            UpdateAreaPanel();

            await StartReachabilityDiagnosisAsync(GetSelectedAppGuid());
        }
        else
        {
            CancelDiagnosisIfStarted();
        }
    }

    private async Task StartReachabilityDiagnosisAsync(string appGuid)
    {
        AppTracer.WriteLine($"Starting diagnosis for {appGuid}");

        // Cancelling the older run is not enough on its own: the field is replaced below, so when
        // that run resumes, its finally block sees it is no longer current and leaves the controls
        // alone.
        if (m_CancellationTokenSource != null)
        {
            try
            {
                AppTracer.WriteLine("Before cancelling current diag ");
                m_CancellationTokenSource.Cancel();
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }
        }

        // 10 * 1000 ms, so a run is cancelled automatically after ten seconds.
        m_CancellationTokenSource = new CancellationTokenSource(10 * 1000);
        CommunicationPartnerStates states = null;
        // The local copy lets the finally block tell whether this run is still the newest and
        // dispose the source it created.
        var currentTokenSource = m_CancellationTokenSource;
        try
        {
            // set busy
            startButton.IsEnabled = false;
            progressIndicator.Visibility = Visibility.Visible;

            SetAreaFeedback(TextService.UiInstance.GetText("DiagnosisPanel.PleaseWait"));

            UpdateAreaPanel();
            states = await GetCommunicationPartnerStatesAsync(appGuid, m_CancellationTokenSource.Token);
        }
        catch (Exception ex)
        {
            AppTracer.WriteLine(ex);
        }
        finally
        {
            // Example: run A starts, the user picks another application and run B replaces the
            // field. When A completes, its source no longer matches, so A only logs and disposes,
            // while B later draws the area and feedback. States stay null after a timeout or
            // error.
            if (currentTokenSource == m_CancellationTokenSource)
            {
                UpdateAreaPanel(states);

                // set busy finished
                startButton.IsEnabled = true;
                progressIndicator.Visibility = Visibility.Hidden;
                SetDiagnosisFinishedFeedback(states);

                AppTracer.WriteLine($"Finished diagnosis for {appGuid}");
                // Clearing the field makes CancelDiagnosisIfStarted do nothing once the run is
                // finished.
                m_CancellationTokenSource = null;
            }
            else
            {
                AppTracer.WriteLine($"Canceled diagnosis for {appGuid}");
            }

            try
            {
                currentTokenSource.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Null states, from an error, cancellation or timeout, give the unknown text in the default
    /// colour. Otherwise IsSucceeded chooses green or red. Every finished message hides itself
    /// automatically.
    /// </summary>
    private void SetDiagnosisFinishedFeedback(CommunicationPartnerStates states)
    {
        if (states == null)
        {
            SetAreaFeedback(TextService.GetUiText("DiagnosisPanel.DiagnosisUnknown"), true);
        }
        else
        {
            var feedbackText = states.IsSucceeded ? "DiagnosisPanel.DiagnosisSucceeded" : "DiagnosisPanel.DiagnosisFailed";

            var areaFeedbackBrush = states.IsSucceeded ? Brushes.Green : Brushes.Red;
            SetAreaFeedback(TextService.GetUiText(feedbackText), true, areaFeedbackBrush);
        }
    }

    /// <summary>
    /// Only exceptions thrown while the helper call starts are caught here. A fault of the returned
    /// task surfaces at the caller's await, where it is traced.
    /// </summary>
    private Task<CommunicationPartnerStates> GetCommunicationPartnerStatesAsync(string appGuid, CancellationToken token)
    {
        try
        {
            return CommunicationDiagnosisHelper.GetCommunicationPartnerStatesAsync(appGuid, token);
        }
        catch (Exception ex)
        {
            AppTracer.WriteLine(ex);
        }

        return null;
    }

    /// <summary>
    /// Any pending hide timer is stopped first, so an older timer cannot hide this new text. A null
    /// text only collapses the block.
    /// </summary>
    private void SetAreaFeedback(IMultiLanguageText areaFeedbackText, bool autoHide = false, Brush foreground = null)
    {
        if (m_AutoHideTimer != null)
        {
            m_AutoHideTimer.Stop();
            m_AutoHideTimer = null;
        }

        if (areaFeedbackText == null)
        {
            areaFeedbackTextBlock.Visibility = Visibility.Collapsed;
            return;
        }

        areaFeedbackTextBlock.Foreground = foreground ?? m_DefaultForeground;
        areaFeedbackText.BindToProperty(areaFeedbackTextBlock, TextBlock.TextProperty);
        areaFeedbackTextBlock.Visibility = Visibility.Visible;

        if (autoHide)
        {
            // Fires once after 20 s at Background priority on this control's dispatcher;
            // HideFeedbackMessage stops it.
            m_AutoHideTimer = new DispatcherTimer(TimeSpan.FromSeconds(20), DispatcherPriority.Background, HideFeedbackMessage, Dispatcher);
            m_AutoHideTimer.Start();
        }
    }

    /// <summary>
    /// The list is rebuilt on every show, so the old selection is found again by its application
    /// GUID.
    /// </summary>
    private void UpdateAppsComboBox()
    {
        //if apps selection did not change we must preserve last selection
        string lastSelectedAppGuid = this.GetSelectedAppGuid();

        var appsList = new List<InstalledApplicationInfoViewModel>();

        try
        {
            appsList.AddRange(App.CommonConfigurationService.GetInstalledApplications().Select(a =>
                        new InstalledApplicationInfoViewModel(a)).ToList());
        }
        catch (Exception ex)
        {
            AppTracer.WriteLine(ex);
        }


        // The first entry wraps no application, and GetSelectedAppGuid returns null for it.
        appsList.Insert(0, new InstalledApplicationInfoViewModel(null));
        appsComboBox.ItemsSource = appsList;
        appsComboBox.DisplayMemberPath = "Text.Text";
        if (!string.IsNullOrEmpty(lastSelectedAppGuid))
        {
            appsComboBox.SelectedItem = appsList.FirstOrDefault(a => a.InstalledApplicationInfo?.ApplicationGuid == lastSelectedAppGuid);
        }

        if (appsComboBox.SelectedItem == null)
        {
            // Example: one installed application gives a count of 2, so index 1 selects that
            // application. With zero or several applications, index 0 selects the entry without an
            // application.
            if (appsList.Count == 2)
            {
                appsComboBox.SelectedIndex = 1;
            }
            else if (appsList.Count > 0)
            {
                appsComboBox.SelectedIndex = 0;
            }
        }
    }

    /// <summary>
    /// The default null draws the area without results. Storing the states lets a language change
    /// redraw the same results.
    /// </summary>
    private void UpdateAreaPanel(CommunicationPartnerStates states = null)
    {
        m_LastStates = states;

        var selectedAppGuid = GetSelectedAppGuid();
        var area = CommunicationAreaBuilder.CreateCommunicationArea(selectedAppGuid, states);

        areaPanel.Reset(area);

        areaPanel.Visibility = Visibility.Visible;
    }

    private string GetSelectedAppGuid()
    {
        var installedApp = GetSelectedApplicationInfo();
        return installedApp?.ApplicationGuid;
    }

    private InstalledApplicationInfo GetSelectedApplicationInfo()
    {
        return (appsComboBox.SelectedItem as InstalledApplicationInfoViewModel)?.InstalledApplicationInfo;
    }

    private async void StartButton_OnClick(object sender, RoutedEventArgs e)
    {
        var selectedAppGuid = GetSelectedAppGuid();
        await StartReachabilityDiagnosisAsync(selectedAppGuid);
    }

    private async void AppsComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Changes before the control is loaded are ignored; the visibility handler starts the
        // first run itself.
        if (!this.IsLoaded)
        {
            return;
        }

        CancelDiagnosisIfStarted();

        UpdateAreaPanel();
        await StartReachabilityDiagnosisAsync(GetSelectedAppGuid());
    }

    private void CancelDiagnosisIfStarted()
    {
        // cancel current diagnosis if running
        if (m_CancellationTokenSource != null)
        {
            try
            {
                // Cancel(false) runs every registered callback even if one throws. The catch also
                // covers a source already disposed by a finished run.
                m_CancellationTokenSource.Cancel(false);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Timer tick handler; stopping the timer makes it fire only once.
    /// </summary>
    private void HideFeedbackMessage(object sender, EventArgs eventArgs)
    {
        areaFeedbackTextBlock.Visibility = Visibility.Collapsed;
        if (m_AutoHideTimer != null)
        {
            m_AutoHideTimer.Stop();
            m_AutoHideTimer = null;
        }
    }

    /// <summary>
    /// Source of the newest run; null when no run is pending.
    /// </summary>
    private CancellationTokenSource m_CancellationTokenSource;
    private DispatcherTimer m_AutoHideTimer;
    private Brush m_DefaultForeground;

    /// <summary>
    /// States last passed to UpdateAreaPanel, used to redraw after a language change.
    /// </summary>
    private CommunicationPartnerStates m_LastStates;
}
