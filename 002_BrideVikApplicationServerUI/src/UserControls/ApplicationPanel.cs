/*
 * Shows one application in the server UI and keeps it current. The five sub-panels share the
 * application GUID and one CloseSupport instance. A 2-second DispatcherTimer runs only while the
 * control is visible. On each tick the panel refreshes users and online states. When the
 * application's InstalledOn time changes, it also refreshes endpoints and user roles and raises
 * ApplicationUpdated. CloseSupport turns that event into CloseRequest, so diagnosis dialogs opened
 * with it are asked to close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.UI.Dialogs;
using BrideVik.DiagnosisInfo;
namespace BrideVik.ApplicationServer.UI.UserControls
{
  /// <summary>
  /// Interaction logic for ApplicationPanel.xaml
  /// </summary>
  public partial class ApplicationPanel : UserControl
  {
    /// <summary>
    /// Install time from the last successful lookup, used as the baseline for change detection;
    /// stays null until the first lookup succeeds.
    /// </summary>
    DateTime? m_InstalledOn;
    readonly DispatcherTimer m_Timer;
    readonly CloseSupport m_CloseSupport;
    /// <summary>
    /// Initialisierungskonstruktor
    /// </summary>
    public ApplicationPanel(string applicationGuid)
    {
      ApplicationGuid = applicationGuid;
      InitializeComponent();

      // One instance is handed to every sub-panel and returned by GetCloseSupport, so an
      // application update raises a single CloseRequest that reaches all of them.
      var closeSupport = new CloseSupport(this);
      m_CloseSupport = closeSupport;
      OperatorDevicesPanel.Initialize(applicationGuid, closeSupport);
      EndPointsPanel.Initialize(applicationGuid, closeSupport);
      RecordingsPanel.Initialize(applicationGuid, closeSupport);
      MessagesPanel.Initialize(applicationGuid, closeSupport);
      RecipeManagementPanel.Initialize(applicationGuid, closeSupport);

      // ContextIdle priority lets ticks wait until higher-priority dispatcher work is done; the
      // timer starts disabled and is started only by the visibility handler.
      m_Timer = new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher);
      m_Timer.IsEnabled = false;
      m_Timer.Interval = new TimeSpan(0, 0, 0, 0, 2000);
      m_Timer.Tick += (sender, args) => RefreshPeriodically();
      
      // Online states are loaded once here, before the panel is first shown and before the timer
      // can run.
      UpdateOnlineStates();
      IsVisibleChanged += ApplicationPanel_IsVisibleChanged; 
    }
    internal IDiagnosisInfoDialogCloseSupport GetCloseSupport()
    {
      return m_CloseSupport; 
    }
    void RefreshPeriodically()
    {
      if (IsVisible && App.ApplicationConfigurationService != null)
      {
        // The endpoint and role refresh and the event run only when the install time changed;
        // users and online states below refresh on every tick.
        if (IsUpdated())
        {
          EndPointsPanel.UpdateEndPointsCollection();
          OperatorDevicesPanel.UpdateUserRoles();
          if (ApplicationUpdated != null)
          {
            ApplicationUpdated(this, EventArgs.Empty);
          }
        }
        OperatorDevicesPanel.UpdateUsers();
        UpdateOnlineStates();
      }
    }
    void UpdateOnlineStates()
    {
      EndPointsPanel.UpdateOnlineStates();
      OperatorDevicesPanel.UpdateOnlineStates();
    }
    void ApplicationPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (IsVisible)
      {
        m_Timer.Start();
        // Refreshes at once on becoming visible instead of waiting for the first 2000 ms tick.
        RefreshPeriodically();
      }
      else
      {
        m_Timer.Stop(); 
      }
    }
    public string ApplicationGuid { get; private set; }
    public event EventHandler ApplicationUpdated;
    bool IsUpdated()
    {
      // No lookup is made while an asynchronous operation runs, so no change can be reported until
      // it ends.
      if (App.IsAsyncOperationRunning)
      {
        return false;
      }
      // Any exception from the lookup or from reading InstalledOn is swallowed, and the call
      // reports no change.
      try
      {
        var appInfo = App.ApplicationConfigurationService.GetApplicationInfo(ApplicationGuid);
        // The first successful lookup only stores the baseline and returns false; later calls
        // return true once per change of InstalledOn.
        if (!m_InstalledOn.HasValue)
        {
          m_InstalledOn = appInfo.InstalledOn; 
        }
        else if (appInfo != null && m_InstalledOn.Value != appInfo.InstalledOn)
        {
          m_InstalledOn = appInfo.InstalledOn;
          return true; 
        }
      }
      catch (Exception)
      {
      }
      return false;
    }
    sealed class CloseSupport : IDiagnosisInfoDialogCloseSupport
    {
      public CloseSupport(ApplicationPanel panel)
      {
        // Subscribes for the panel's lifetime; the raised CloseRequest passes this CloseSupport as
        // sender, not the panel.
        panel.ApplicationUpdated += (sender, args) =>
                                      {
                                        // The local copy keeps a handler removed between the null
                                        // check and the call from causing a
                                        // NullReferenceException.
                                        var copy = CloseRequest;
                                        if (copy != null)
                                        {
                                          copy(this, EventArgs.Empty);
                                        }
                                      };
      }
      public event EventHandler CloseRequest;
    }
  }
}
