using System;
using System.ComponentModel;
using System.Globalization;

namespace BrideVik.DiagnosisInfo
{
	/// <summary>
	/// One row of a DiagnosisInfoDialog: a caption, or a diagnosis property whose value is
	/// refreshed by the dialog's context.
	/// </summary>
	public class DiagnosisInfoPropertyListItem : INotifyPropertyChanged
	{
		private readonly string m_NumberFormat;
		private readonly bool m_IsDateTimeValue;
		private readonly bool m_IsTimeSpanValue;
		private string m_Value;
		private DateTime? m_ModifiedOn;

		/// <summary>
		/// Caption row.
		/// </summary>
		public DiagnosisInfoPropertyListItem(IMultiLanguageText title)
		{
			Name = title;
			IsCaption = true;
		}

		/// <summary>
		/// Property row. A number format applies to numeric values; a date time value is shown in
		/// local time, a time span value (milliseconds) as a duration.
		/// </summary>
		public DiagnosisInfoPropertyListItem(int propertyId, IMultiLanguageText name, string numberFormat = null, bool isDateTimeValue = false, bool isTimeSpanValue = false, bool isErrorItem = false)
		{
			PropertyId = propertyId;
			Name = name;
			m_NumberFormat = numberFormat;
			m_IsDateTimeValue = isDateTimeValue;
			m_IsTimeSpanValue = isTimeSpanValue;
			IsErrorItem = isErrorItem;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public int PropertyId { get; }

		public IMultiLanguageText Name { get; }

		public bool IsCaption { get; }

		/// <summary>
		/// True for the property whose value tells whether the object has an error.
		/// </summary>
		public bool IsErrorItem { get; }

		public string Tag { get; set; }

		public string Value => m_Value;

		public DateTime? ModifiedOn => m_ModifiedOn;

		/// <summary>
		/// Sets the value as sent by the service (invariant text); null clears it.
		/// </summary>
		public void UpdateValue(string value, DateTime? modifiedOn = null)
		{
			var text = value;
			if (value != null)
			{
				if (m_IsDateTimeValue && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var dateTime))
				{
					text = dateTime.ToLocalTime().ToString(CultureInfo.CurrentCulture);
				}
				else if (m_IsTimeSpanValue && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var milliseconds))
				{
					text = TimeSpan.FromMilliseconds(milliseconds).ToString("c", CultureInfo.CurrentCulture);
				}
				else if (m_NumberFormat != null && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
				{
					text = number.ToString(m_NumberFormat, CultureInfo.CurrentCulture);
				}
			}

			if (text != m_Value || modifiedOn != m_ModifiedOn)
			{
				m_Value = text;
				m_ModifiedOn = modifiedOn;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ModifiedOn)));
			}
		}
	}
}
