/*
 * Feeds a diagnosis dialog with read, write and data-table statistics for one operator device of
 * one application. GetProperties builds a fixed list of caption rows and property rows.
 * UpdateListItemValues later fetches the device's current diagnosis data from the application
 * configuration service and writes each value into the row with the matching property id. Clear
 * asks the same service to erase the device's diagnosis data. Service failures are traced and do
 * not reach the dialog.
 */
namespace BrideVik.ApplicationServer.UI.Dialogs
{
	using BrideVik.ApplicationServer.Configuration.Interfaces;
	using BrideVik.ApplicationServer.Standard.Annotations;
	using BrideVik.ApplicationServer.Standard.Diagnosis;
	using App = BrideVik.ApplicationServer.UI.App;
	using BrideVik.DiagnosisInfo;

	using System;
	using System.Collections.Generic;
	using System.Linq;

	internal class OperatorDeviceDiagnosisInfoDialogContext : IDiagnosisInfoDialogContext
	{
		private readonly string m_OperatorDeviceName;
		private readonly string m_ApplicationGuid;

		public OperatorDeviceDiagnosisInfoDialogContext([NotNull] string operatorDeviceName, [NotNull] string applicationGuid)
		{
			if (operatorDeviceName == null)
				throw new ArgumentNullException("operatorDeviceName");
			if (applicationGuid == null)
				throw new ArgumentNullException("applicationGuid");

			m_OperatorDeviceName = operatorDeviceName;
			m_ApplicationGuid = applicationGuid;

			DiagnosisObjectName = m_OperatorDeviceName;
			// The display name is the device name as invariant text and is not looked up as a
			// translation key.
			DisplayObjectName = TextService.UiInstance.GetInvariantText(DiagnosisObjectName);
		}

		public IEnumerable<DiagnosisInfoPropertyListItem> GetListItems()
		{
			// Each call builds a new list, so rows from earlier calls are not reused.
			return GetProperties();
		}

		public string DiagnosisObjectName { get; }

		public IMultiLanguageText DisplayObjectName { get; }

		public void UpdateListItemValues(IEnumerable<DiagnosisInfoPropertyListItem> listItems)
		{
			OperatorDeviceDiagnosisData odDiagnosisObject = GetOperatorDeviceDiagnosisDatas();
			if (odDiagnosisObject == null)
			{
				// When the data cannot be fetched, the rows are left unchanged and keep their last
				// shown values.
				return;
			}

			// A missing property collection is treated as empty, so every non-caption row then
			// gets a null value.
			List<GeneralDiagnosisPropertyData> diagnosisPropertyDatas = odDiagnosisObject.Properties?.ToList() ?? new List<GeneralDiagnosisPropertyData>();
			foreach (DiagnosisInfoPropertyListItem element in listItems)
			{
				if (element.IsCaption)
				{
					continue;
				}
				// Rows are matched to data by numeric property id, which CreateProperty set from
				// the enum value.
				GeneralDiagnosisPropertyData diagnosisPropertyData = diagnosisPropertyDatas.FirstOrDefault(a => a.PropertyId == element.PropertyId);
				if (diagnosisPropertyData == null)
				{
					// A row whose property is absent from the fetched data is reset to null rather
					// than left with a stale value.
					element.UpdateValue(null);
					continue;
				}
				element.UpdateValue(diagnosisPropertyData.Value, diagnosisPropertyData.ModifiedOn);
			}
		}

		public void Clear()
		{
			try
			{
				// Errors are only traced, so the caller gets no sign that clearing failed.
				App.ApplicationConfigurationService.ClearDiagnosisData(m_ApplicationGuid, (int)DiagnosisObjectType.OperatorDevice, m_OperatorDeviceName);
			}
			catch (Exception exc)
			{
				AppTracer.WriteLine(exc);
			}
		}

		public static IEnumerable<DiagnosisInfoPropertyListItem> GetProperties()
		{
			// Three groups follow, each opening with a caption row, and the order here is the
			// order of rows in the dialog.
			return new List<DiagnosisInfoPropertyListItem>
			{
				CreateProperty("OperatorDeviceDiagnosisInfoDialog.Group.Read"),
				CreateProperty(OperatorDeviceAppManagerRequestPropertyIdType.LastDataPointsReadOn),
				CreateProperty(OperatorDeviceAppManagerRequestPropertyIdType.LastReadTime, "0"),
				CreateProperty(OperatorDeviceAppManagerRequestPropertyIdType.MaxReadTime, "0"),
				CreateProperty(OperatorDeviceAppManagerRequestPropertyIdType.LastReadErrorOn, isErrorItem:true),

				CreateProperty("OperatorDeviceDiagnosisInfoDialog.Group.Write"),
				CreateProperty(OperatorDeviceAppManagerRequestPropertyIdType.LastDataPointsWrittenOn),
				CreateProperty(OperatorDeviceAppManagerRequestPropertyIdType.LastWriteTime, "0"),
				CreateProperty(OperatorDeviceAppManagerRequestPropertyIdType.MaxWriteTime, "0"),
				CreateProperty(OperatorDeviceAppManagerRequestPropertyIdType.LastWriteErrorOn, isErrorItem:true),

				CreateProperty("OperatorDeviceDiagnosisInfoDialog.Group.ReadDataTables"),
				CreateProperty(OperatorDeviceAppManagerRequestPropertyIdType.DataTablesLastDataPointsReadOn),
				CreateProperty(OperatorDeviceAppManagerRequestPropertyIdType.DataTablesLastReadTime, "0"),
				CreateProperty(OperatorDeviceAppManagerRequestPropertyIdType.DataTablesMaxReadTime, "0"),
				CreateProperty(OperatorDeviceAppManagerRequestPropertyIdType.DataTablesLastReadErrorOn, isErrorItem:true)
			};
		}

		private OperatorDeviceDiagnosisData GetOperatorDeviceDiagnosisDatas()
		{
			OperatorDeviceDiagnosisData diagnosisResult;

			try
			{
				// Only this one device name is requested, and the first entry of the result is
				// used.
				OperatorDeviceDiagnosisData[] diagnosisResults = App.ApplicationConfigurationService.GetOperatorDeviceDiagnosisDatas(
					m_ApplicationGuid, new[] { m_OperatorDeviceName }, false);
				// A null result or an empty array both give null, which the caller handles by
				// skipping the update.
				diagnosisResult = diagnosisResults?.FirstOrDefault();
			}
			catch (Exception exc)
			{
				AppTracer.WriteLine(exc);
				diagnosisResult = null;
			}

			return diagnosisResult;
		}

		private static DiagnosisInfoPropertyListItem CreateProperty(OperatorDeviceAppManagerRequestPropertyIdType propertyId,
			string numberFormat = null, bool isErrorItem = false)
		{
			// For example, LastReadTime gives the text key
			// OperatorDeviceDiagnosisInfoDialog.OperatorDeviceAppManagerRequestPropertyIdType.LastReadTime.
			string key = "OperatorDeviceDiagnosisInfoDialog" + "." + "OperatorDeviceAppManagerRequestPropertyIdType" + "." +
					 propertyId.ToString();

			return new DiagnosisInfoPropertyListItem((int) propertyId, TextService.GetUiText(key), numberFormat,
				isErrorItem: isErrorItem);
		}

		/// <summary>
		/// Builds a caption row that carries only a title and no property id.
		/// </summary>
		private static DiagnosisInfoPropertyListItem CreateProperty(string titleTextId)
		{
			return new DiagnosisInfoPropertyListItem(TextService.GetUiText(titleTextId));
		}
	}
}
