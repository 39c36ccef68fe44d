/*
 * Supplies a diagnosis info dialog with the data point recording state of one application, which
 * is identified by m_ApplicationGuid. GetListItems builds the rows: fixed general and read rows
 * first, then one caption and three rows for each configured recording. UpdateListItemValues
 * fetches the overall recording diagnosis data once per call. It fills each row either from the
 * root properties or from the child whose name equals the row's Tag. Clear asks the configuration
 * service to drop that diagnosis data. Every service call traces and swallows its exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.DiagnosisInfo;

namespace BrideVik.ApplicationServer.UI.UserControls
{
  internal sealed class DataPointRecordingsStateConnector : ServiceDiagnosisStateConnector<OverallDataPointRecordingPropertyIdType>, IDiagnosisInfoDialogContext
  {
    private readonly string m_ApplicationGuid;

    public DataPointRecordingsStateConnector(string applicationGuid, IDiagnosisInfoDialogCloseSupport closeSupport)
      : base(TextService.GetUiText("DataPointRecordingsStateConnector.ObjectName"), DiagnosisObjectType.OverallDataPointRecording, TextService.GetUiText("DataPointRecordingsStateConnector.NoneToolTipText"), closeSupport)
    {
      m_ApplicationGuid = applicationGuid;
    }

    public void UpdateListItemValues(IEnumerable<DiagnosisInfoPropertyListItem> listItems)
    {
      // If the fetch fails or returns nothing, every row keeps its current value instead of being
      // cleared.
      ServiceDiagnosisData serviceDiagnosisData = GetServiceDiagnosisDatas();
      if (null == serviceDiagnosisData)
      {
        return;
      }

      // The root properties are copied once, outside the loop, and all untagged rows share them. A
      // missing list becomes an empty list, so lookups simply find nothing.
      List<GeneralDiagnosisPropertyData> rootProperties = serviceDiagnosisData.Properties?.ToList();
      if (null == rootProperties)
      {
        rootProperties = new List<GeneralDiagnosisPropertyData>();
      }

      foreach (DiagnosisInfoPropertyListItem item in listItems)
      {
        // Caption rows hold no value, so they are skipped.
        if (item.IsCaption)
        {
          continue;
        }

        List<GeneralDiagnosisPropertyData> properties;
        // A tagged row reads from the child whose Name equals its Tag. If that child or its
        // property list is missing, the row gets an empty list and ends up with a null value.
        if (null != item.Tag)
        {
          ServiceDiagnosisData childData = serviceDiagnosisData.Children?.FirstOrDefault(a => a.Name == item.Tag);
          properties = childData?.Properties?.ToList();
          if (null == properties)
          {
            properties = new List<GeneralDiagnosisPropertyData>();
          }
        }
        else
        {
          properties = rootProperties;
        }

        // Rows are matched by PropertyId. With no match, the value is cleared. With a match, the
        // value is passed along with its modification time.
        GeneralDiagnosisPropertyData propertyData = properties.FirstOrDefault(a => a.PropertyId == item.PropertyId);
        if (null == propertyData)
        {
          item.UpdateValue(null);
        }
        else
        {
          item.UpdateValue(propertyData.Value, propertyData.ModifiedOn);
        }
      }
    }

    public void Clear()
    {
      try
      {
        // Exceptions are traced and swallowed, so the caller gets no sign that the clear failed.
        App.ApplicationConfigurationService.ClearDiagnosisData(m_ApplicationGuid, (int)DiagnosisObjectType.OverallDataPointRecording, null);
      }
      catch (Exception ex)
      {
        AppTracer.WriteLine(ex);
      }
    }

    protected override string PropertyIdTypeTextIdPrefix => "DataPointRecordingsStateConnector.DataPointRecordingPropertyIdType.";

    /// <summary>
    /// The connector itself serves as the dialog context, supplying both the rows and their values.
    /// </summary>
    protected override IDiagnosisInfoDialogContext GetDiagnosisInfoDialogContext()
    {
      return this;
    }

    public IEnumerable<DiagnosisInfoPropertyListItem> GetListItems()
    {
      // Six fixed rows come first, captions included, and each recording adds four more. For
      // example, two recordings give 6 + 2 × 4 = 14 rows.
      List<DiagnosisInfoPropertyListItem> listItems = new List<DiagnosisInfoPropertyListItem>
      {
        CreateProperty("DataPointRecordingsStateConnector.Group.GeneralErrors"),
        CreateProperty(OverallDataPointRecordingPropertyIdType.GeneralLastErrorText, null, null, true),

        CreateProperty("DataPointRecordingsStateConnector.Group.ReadDataPoints"),
        CreateProperty(OverallDataPointRecordingPropertyIdType.ReadDataPointsLastTime),
        CreateProperty(OverallDataPointRecordingPropertyIdType.ReadDataPointsLastCount),

        CreateProperty(OverallDataPointRecordingPropertyIdType.ReadDataPointsLastDataPointsText),
      };

      // If the service call fails this is null, and only the six fixed rows are returned.
      ConfigurationRecordingDataPoint[] recordingDataPoints = GetRecordingDataPoints();
      if (null != recordingDataPoints)
      {
        foreach (ConfigurationRecordingDataPoint item in recordingDataPoints)
        {
          // This key joins EndPointName and DataPointName with a dot; endpoint Pump1 and data
          // point Temp give Pump1.Temp. It is passed with each of the recording's three value
          // rows.
          string csvFileName = item.EndPointName + "." + item.DataPointName;
          listItems.Add(CreateProperty(TextService.UiInstance.GetParametrizedText("DataPointRecordingsStateConnector.Group.SpecificRecording", item.DataPointName)));
          listItems.Add(CreateProperty(DataPointRecordingPropertyIdType.CurrentRecordedValuesCount, null, csvFileName));
          listItems.Add(CreateProperty(DataPointRecordingPropertyIdType.LastLoadTime, null, csvFileName));
          listItems.Add(CreateProperty(DataPointRecordingPropertyIdType.LastSaveTime, null, csvFileName));
        }
      }

      return listItems;
    }

    private ServiceDiagnosisData GetServiceDiagnosisDatas()
    {
      try
      {
        // Only the OverallDataPointRecording object is requested, named by its enum text, and the
        // first result is kept. A null array or a thrown error yields null.
        ServiceDiagnosisData[] diagDatas = App.ApplicationConfigurationService.GetServiceDiagnosisDatas(m_ApplicationGuid, new string[] { DiagnosisObjectType.OverallDataPointRecording.ToString() }, false);
        return diagDatas?.FirstOrDefault();
      }
      catch (Exception ex)
      {
        AppTracer.WriteLine(ex);
        return null;
      }
    }

    private ConfigurationRecordingDataPoint[] GetRecordingDataPoints()
    {
      try
      {
        // If this call throws, the error is traced and null is returned.
        return App.ApplicationConfigurationService.GetAllRecordingDataPoints(m_ApplicationGuid);
      }
      catch (Exception ex)
      {
        AppTracer.WriteLine(ex);
        return null;
      }
    }
  }
}
