/*
 * Wraps one error-log item for display. It turns the item's object type, name, error property Id
 * and dates into localized texts and culture-formatted strings, and picks a status brush according
 * to the mode. Texts are looked up through TextService on every property read, not cached.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.DiagnosisInfo
{
	public class DiagnosisErrorLogItemViewModel
	{
		private readonly IDiagnosisErrorLogItem m_Data;
		private readonly DiagnosisObjectType m_DiagnosisObjectType;
		private readonly DiagnosisErrorLogItemMode m_Mode;

		public long Id => m_Data.Id;

		public IMultiLanguageText ComponentName
		{
			get
			{
				var componentName = m_Data.ObjectName;
				// The key ends with the object type's name; a non-empty object name is passed as
				// the text parameter, otherwise the unparameterized text is used.
				var componentTypeKey = "SharedControls.DiagnosisErrorLogItemDialog.ComponentName." + m_DiagnosisObjectType;

				if (string.IsNullOrEmpty(componentName))
				{
					return TextService.UiInstance.GetText(componentTypeKey);
				}

				return TextService.UiInstance.GetParametrizedText(componentTypeKey, new object[] { componentName });
			}
		}

		public IMultiLanguageText SystemError
		{
			get
			{
				// The numeric ErrorPropertyId is converted to the enum type that belongs to the
				// object type, so its member name becomes the last part of the key; a value that
				// enum does not define formats as its number.
				Enum propertyId = (Enum)Enum.ToObject(DiagnosisUtilities.GetPropertyIdsType(m_DiagnosisObjectType), m_Data.ErrorPropertyId);
				return TextService.UiInstance.GetText($"SharedControls.DiagnosisErrorLogItemDialog.ComponentName.{m_DiagnosisObjectType}.{propertyId}");
			}
		}

		public string DetailedErrorText => m_Data.DetailedErrorText;
		public string OccurredOn => m_Data.OccurredOn.ToString(CultureInfo.CurrentCulture);

		public string ConfirmedOn
		{
			get
			{
				if (m_Data.ConfirmedOn == null)
				{
					return null;
				}

				return m_Data.ConfirmedOn.Value.ToString(CultureInfo.CurrentCulture);
			}
		}

		public Brush StatusBrush
		{
			get
			{
				// Archived rows get no brush; active rows use the connection-error fill, which is
				// red because no soft-error flag is passed.
				if (m_Mode == DiagnosisErrorLogItemMode.ArchivedErrors)
				{
					return null;
				}

				return DiagnosisInfoBrushes.GetFillBrush(DiagnosisEndPointConnectionState.ConnectionError);
			}
		}

		public DiagnosisErrorLogItemViewModel([NotNull] IDiagnosisErrorLogItem data, DiagnosisErrorLogItemMode mode)
		{
			m_Data = data ?? throw new ArgumentNullException(nameof(data));
			m_DiagnosisObjectType = data.ObjectType;
			m_Mode = mode;
		}
	}
}
