using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ComponentModel;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.EndPointAdapter;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.ApplicationServer.UI.Dialogs;
using BrideVik.NamedParameters;

namespace BrideVik.ApplicationServer.UI.ViewModel
{
  /// <summary>
  /// Configuration End Point View Model.
  /// </summary>
  public class ConfigurationEndPointViewModel : INotifyPropertyChanged
  {
    #region Fields

    private ConfigurationEndPoint m_ConfigurationEndPoint;
    private DiagnosisEndPointConnectionState m_OnlineConnectionState;
    private IMultiLanguageText m_OnlineToolTipText;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the Configuration End Point. Can be <c>null</c>.
    /// </summary>
    public ConfigurationEndPoint ConfigurationEndPoint
    {
      get { return m_ConfigurationEndPoint; }
    }

    #endregion

    #region Construction

    /// <summary>
    /// Default Constructor.
    /// </summary>
    /// <param name="configurationEndPoint">End Point configuration.</param>
    /// <param name="endPointAdapter">End Point Adapter, can be <c>null</c>.</param>
    public ConfigurationEndPointViewModel(ConfigurationEndPoint configurationEndPoint, LoadedEndPointAdapter endPointAdapter)
    {
      if (configurationEndPoint == null)
      {
        throw new ArgumentNullException("configurationEndPoint");
      }

      m_ConfigurationEndPoint = configurationEndPoint;
      // The online state stays Invalid, and the tooltip text null, until UpdateOnlineState is
      // first called.
      m_OnlineConnectionState = DiagnosisEndPointConnectionState.None;
      SetParametersDisplayText(endPointAdapter);
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Updates the configuration end point.
    /// </summary>
    /// <param name="configurationEndPoint">new configuration.</param>
    /// <param name="endPointAdapter">adapter</param>
    public void UpdateConfigurationEndPoint(ConfigurationEndPoint configurationEndPoint, LoadedEndPointAdapter endPointAdapter)
    {
      if (configurationEndPoint == null)
      {
        throw new ArgumentNullException("configurationEndPoint");
      }

      m_ConfigurationEndPoint = configurationEndPoint;
      // The display text is rebuilt before the notifications below, so bindings that read
      // ParametersDisplayText get the new value.
      SetParametersDisplayText(endPointAdapter);;
      OnPropertyChanged("Address");
      OnPropertyChanged("ParametersDisplayText");
      OnPropertyChanged("IsInstalled");
      OnPropertyChanged("AdapterNameVersion");
      OnPropertyChanged("ConfigurationEndPoint");
    }


    /// <summary>
    /// Updates the online state.
    /// </summary>
    /// <param name="connectionState">The connection state.</param>
    /// <param name="toolTipText">The toolTip text, contains error text.</param>
    public void UpdateOnlineState(DiagnosisEndPointConnectionState connectionState, IMultiLanguageText toolTipText)
    {
      m_OnlineConnectionState = connectionState;
      m_OnlineToolTipText = toolTipText;
      OnPropertyChanged("OnlineConnectionState");
      OnPropertyChanged("OnlineToolTipText");
    }

    #endregion

    #region Binding Properties

    /// <summary>
    /// Gets the online connection state.
    /// </summary>
    public DiagnosisEndPointConnectionState OnlineConnectionState
    {
      get { return m_OnlineConnectionState; }
    }

    /// <summary>
    /// Gets the ToolTipText.
    /// In case of an error, the reason is displayed.
    /// </summary>
    public IMultiLanguageText OnlineToolTipText
    {
      get { return m_OnlineToolTipText; }
    }

    /// <summary>
    /// Gets the End Point name.
    /// </summary>
    public string Name
    {
      get { return m_ConfigurationEndPoint.Name; }
    }

    /// <summary>
    /// Gets the address.
    /// </summary>
    public string Address
    {
      get { return m_ConfigurationEndPoint.Address; }
    }

    /// <summary>
    /// Gets the display text for the parameters.
    /// </summary>
    public string ParametersDisplayText
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the text telling whether the adapter is installed.
    /// </summary>
    public IMultiLanguageText IsInstalled
    {
      // The yes/no text is looked up on each read, so it follows the current language whenever
      // IsInstalled is notified.
      get { return TextService.GetUiText((m_ConfigurationEndPoint.IsAdapterInstalled ? "EndPointAdapters.Yes" : "EndPointAdapters.No")); }
    }

    public bool IsAdapterInstalled
    {
      get { return m_ConfigurationEndPoint.IsAdapterInstalled; }
    }


    /// <summary>
    /// Gets the adapter name of the configured package.
    /// </summary>
    public string AdapterName
    {
      get
      {
        if (m_ConfigurationEndPoint == null || m_ConfigurationEndPoint.PackageDescription == null)
        {
          return TextService.GetUiInstanceString("EndPointAdapters.NotConfigured");
        }
        return m_ConfigurationEndPoint.PackageDescription.Name;
      }
    }
    public string AdapterDisplayName
    {
      get
      {
        if (m_ConfigurationEndPoint == null || m_ConfigurationEndPoint.PackageDescription == null)
        {
          return TextService.GetUiInstanceString("EndPointAdapters.NotConfigured");
        }
        return ViewAdapterDescription.GetDisplayText(m_ConfigurationEndPoint.PackageDescription);
      }
    }
    #endregion
    #region INotifyPropertyChanged Members
    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
      PropertyChangedEventHandler evt = PropertyChanged;
      if (evt != null)
      {
        evt(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion
    #region Helper methods

    /// <summary>
    /// Sets the parameters display text.
    /// </summary>
    /// <param name="endPointAdapter">The Endpoint adapter.</param>
    private void SetParametersDisplayText(LoadedEndPointAdapter endPointAdapter)
    {
      // Any failure leaves ParametersDisplayText null instead of throwing, so a failing adapter
      // cannot break construction or an update. Example: visible parameters Port=502 and
      // Timeout=1000 with list separator "," give "Port=502, Timeout=1000".
      try
      {
        // Without an adapter there are no parameter descriptions, so no text is shown.
        if (endPointAdapter == null || m_ConfigurationEndPoint == null)
        {
          ParametersDisplayText = null;
          return;
        }
        // get stored configuration parameters
        List<NamedParameterData> configParams = new List<NamedParameterData>();
        // Null or empty stored parameters leave configParams as an empty list, never null.
        if (SharedUtilities.AnyAllowNull(m_ConfigurationEndPoint.Parameters))
        {
          configParams = m_ConfigurationEndPoint.Parameters.ToList();
        }
        // get available parameter descriptions
        IEnumerable<OnlineNamedParameterDescription> availableParameters = null;
        try
        {
          // ToArray forces enumeration inside this try, so errors raised while enumerating are
          // caught too. A failure is traced and leaves the descriptions empty, so the context is
          // built from the stored values alone.
          availableParameters = endPointAdapter.EndPointAccessSupport.GetParameterDescriptions(new EndPointAdapterFeedbackContextDialog()).ToArray();
        }
        catch (Exception error)
        {
          // can throw an exception here, just ignore it and return no parameters
          AppTracer.WriteLine(error);
        }

        List<OnlineNamedParameterDescription> uiOnlineParameterDescription = new List<OnlineNamedParameterDescription>();
        if (SharedUtilities.AnyAllowNull(availableParameters))
        {
          uiOnlineParameterDescription = availableParameters.ToList();
        }
        // create a context
        EndPointNamedParameterContext endPointNamedParameterContext = new EndPointNamedParameterContext(uiOnlineParameterDescription, configParams, endPointAdapter, TextService.UiInstance.CurrentLanguage.Id);
        // create the parameter display text
        List<string> parameterPairs = new List<string>();


        foreach (NamedParameterCategory category in endPointNamedParameterContext.NamedParameterCategories)
        {
          foreach (INamedParameter parameter in category.NamedParameters)
          {
            // Parameters whose state is not visible are left out of the text.
            if (!endPointNamedParameterContext.GetParameterState(parameter.Description.Name).IsVisible)
            {
              continue;
            }
            // A null value gives "Name=", since string concatenation treats null as empty.
            parameterPairs.Add(parameter.Description.DisplayName + "=" + parameter.Value);
          }
        }
        // The separator follows the current culture, for example ", " or "; ".
        string separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ";
        ParametersDisplayText = string.Join(separator, parameterPairs);
      }
      catch (Exception)
      {
        ParametersDisplayText = null;
      }
    }
    #endregion
  }
}
