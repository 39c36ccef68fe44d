/*
 * Compares old and new status values for a list of data points and writes one operation trace for
 * each data point whose value changed. The constructor captures the user, access context,
 * application and three arrays read at the same index. It also builds a PresentationDataAccess
 * from the application's presentation data. TraceValueChanges skips entries with an empty name, a
 * missing or unsuccessful value, or equal values. It builds display values through GetDisplayValue
 * and hands them to TraceChange, which picks a message key and parameter list by operation type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.App;
using BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.App.PresentationDataServices;

namespace BrideVik.ApplicationServer.Core.DomainLogic.AccessControl
{
  // Attentation: this class is currently not used!!!  If SetValues()-dispatcher creates change logs, some client request causes a deadlock
  public class ValueChangeLogCreator
  {
    /// <summary>
    /// Button traces carry only the new value; SetValue traces carry both the new and the old
    /// value.
    /// </summary>
    public enum OperationType 
    {
      SetValue,
      Button
    }

    private readonly User m_User;
    private readonly DataPointAccessContext m_Context;
    private readonly ApplicationService m_Application;
    private readonly StatusValue[] m_OldStatusValues;
    private readonly StatusValue[] m_NewStatusValues;
    private readonly string[] m_DataPoints;
    private readonly PresentationDataAccess m_PresentationDataAccess;

    /// <summary>
    /// Only user, context and application are checked here. The old and new arrays need at least as
    /// many entries as dataPoints, because a shorter or null array throws inside TraceValueChanges,
    /// where the exception is caught and traced.
    /// </summary>
    public ValueChangeLogCreator(User user, DataPointAccessContext context, ApplicationService application, 
      string[] dataPoints, StatusValue[] oldStatusValues, StatusValue[] newStatusValues)
    {
      if (user == null)
      {
        throw new ArgumentNullException("user");
      }
      if (context == null)
      {
        throw new ArgumentNullException("context");
      }
      if (application == null)
      {
        throw new ArgumentNullException("application");
      }

      // Access to devices are controlled via the guids that were used to establish a gateway connection to a mobile device.
      // Because the connection is wather hold in memory nor persist, the guid alone is sufficient 
      // to secure the operator and thus it is enough to link the users.

      m_User = user;
      m_Context = context;
      m_Application = application;
      m_DataPoints = dataPoints;
      m_OldStatusValues = oldStatusValues;
      m_NewStatusValues = newStatusValues;

      var presentationaData = application.PresentationService.PresentationData;
      m_PresentationDataAccess = new PresentationDataAccess(presentationaData, user.Language, "en");

    }

    public void TraceValueChanges()
    {
      try
      {
        // A failed check only writes a general error trace; processing still continues into the
        // loop.
        if (!SharedUtilities.AnyAllowNull(m_DataPoints))
        {
          TraceCommonError();
        }

        if (!SharedUtilities.AnyAllowNull(m_OldStatusValues))
        {
          TraceCommonError();
        }

        if (!SharedUtilities.AnyAllowNull(m_NewStatusValues))
        {
          TraceCommonError();
        }

        for (int i = 0; i < m_DataPoints.Length; i++)
        {
          string dataPoint = m_DataPoints[i];
          StatusValue oldValue = m_OldStatusValues[i];
          StatusValue newValue = m_NewStatusValues[i];

          string displayName = GetDataPointDisplayName(dataPoint);

          if (string.IsNullOrEmpty(displayName) || HasError(oldValue) || HasError(newValue))
            continue;

          // Values are compared as strings with ordinal equality, so "1.0" and "1" count as a
          // change.
          if (oldValue.Value == newValue.Value)
            continue;

          MultilingualParameter oldDisplayValue;
          MultilingualParameter newDisplayValue;
          OperationType operationType;
          GetDisplayValue(dataPoint, oldValue.Value, newValue.Value, out oldDisplayValue, out newDisplayValue, out operationType);

          TraceChange(displayName, oldDisplayValue, newDisplayValue, operationType);
        }
      }
      catch(Exception e)
      {
        // An exception in the checks or the loop is written to the trace instead of propagating,
        // and data points after it are not traced.
        AppTracer.WriteLine(e);
      }
    }

    /// <summary>
    /// Both values are wrapped unchanged as invariant text and the operation is always SetValue, so
    /// TraceValueChanges produces only SetValue traces.
    /// </summary>
    private void GetDisplayValue(string dataPoint, string oldValue, string newValue, out MultilingualParameter oldDisplayValue,  out MultilingualParameter newDisplayValue, out OperationType operationType)
    {
      oldDisplayValue = new MultilingualParameter(oldValue,MultilingualParameterType.InvariantText);
      newDisplayValue = new MultilingualParameter(newValue,MultilingualParameterType.InvariantText);

      operationType = OperationType.SetValue;
    }

    private string GetDataPointDisplayName(string dataPoint)
    {
      // If you need the display name create the difference between Set and Show value!
      return dataPoint;

    }

    private static bool HasError(StatusValue value)
    {
      // A null value, or any access state other than Succeeded, counts as an error and the entry
      // is skipped.
      if (value == null)
      {
        return true;
      }
      if(value.AccessState != AccessState.Succeeded)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Looks up the status text type, then the first text whose Value equals the raw value, and
    /// returns its display text. Fixed marker strings are returned instead when either the type or
    /// the text is missing.
    /// </summary>
    private string GetStatusText(string value, string statusTextType)
    {
      var statusTextTypeDescription = m_PresentationDataAccess.GetStatusTextType(statusTextType);
      if (statusTextTypeDescription == null)
      {
        return "<Type not found>";
      }

      var statusTextDescription = statusTextTypeDescription.StatusTexts.FirstOrDefault((text) => text.Value == value);
      if (statusTextDescription == null)
      {
        return "<Missing text for value>";
      }

      return m_PresentationDataAccess.GetText(statusTextDescription.DisplayNameId, false);
    }

    private void TraceCommonError()
    {
      AppTracer.WriteLine("Errors while controling", AppTraceCategoryId.User, m_Application.UniqueApplicationName, m_User.GatewayOperatorDeviceName);
    }

    private void TraceSpecificError(string parameterName)
    {
      AppTracer.WriteLine("Errors while setting value: " + parameterName , AppTraceCategoryId.User, m_Application.UniqueApplicationName, m_User.GatewayOperatorDeviceName);
    }

    private void TraceChange(string itemName, MultilingualParameter oldValue, MultilingualParameter newValue, OperationType operationType)
    {
      var itemNameParameter = new MultilingualParameter(itemName, MultilingualParameterType.InvariantText);

      string key=null;
      var parameterList = new List<MultilingualParameter>();
      // For SetValue the parameters are ordered item name, new value, then old value.
      if (operationType == OperationType.Button)
      {
        key = "ButtonOperation";
        parameterList.Add(itemNameParameter);
        parameterList.Add(newValue);
      }
      else
      {
        key = "SetValueOperation";
        parameterList.Add(itemNameParameter);
        parameterList.Add(newValue);
        parameterList.Add(oldValue);
      }

      var trace = MultilingualAppTraceMessage.ToPersistenceString(key, parameterList);
     
      // Operation traces name the gateway by the context's user name, while error traces use the
      // user's device name.
      var gatewayName = m_Context.FullyQualifiedUserName;
      AppTracer.WriteLineOperation(trace,m_Application.UniqueApplicationName, gatewayName);
    }

    private string GetNumericDisplayValue(string dataPointValue, string stringFormat)
    {
      var format = new NumberFormat(stringFormat);

      // An empty conversion result is replaced by a marker that embeds the raw value, so the
      // failure shows in the trace.
      var result = Conversion.GetFormattedNumericValue(dataPointValue, format, false, false, null);
      if (string.IsNullOrEmpty(result))
      {
        return "<ConversionError: " + dataPointValue + ">";
      }
      return result;
    }
  }
}
