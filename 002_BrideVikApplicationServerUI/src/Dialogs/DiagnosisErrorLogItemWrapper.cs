/*
 * Exposes a DiagnosisErrorLogItemData record through the IDiagnosisErrorLogItem interface. Every
 * getter reads the wrapped record on each access, so nothing is copied or cached here.
 */
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using System;


namespace BrideVik.ApplicationServer.UI.Dialogs
{
	internal sealed class DiagnosisErrorLogItemWrapper : IDiagnosisErrorLogItem
	{
		private readonly DiagnosisErrorLogItemData m_Data;

		public DiagnosisErrorLogItemWrapper([NotNull] DiagnosisErrorLogItemData data)
		{
			m_Data = data ?? throw new ArgumentNullException(nameof(data));
		}



		public long Id
		{ get { return m_Data.Id; } }

		public DiagnosisObjectType ObjectType
		{ get { return (DiagnosisObjectType)m_Data.ObjectType; } }

		public string ObjectName
		{ get { return m_Data.ObjectName; } }

		public int ErrorPropertyId
		{ get { return m_Data.ErrorPropertyId; } }

		public DateTime OccurredOn
		{ get { return m_Data.OccurredOn; } }

		public DateTime? ConfirmedOn
		{ get { return m_Data.ConfirmedOn; } }

		public string DetailedErrorText
		{ get { return m_Data.DetailedErrorText; } }

	}
}
