using System.Collections.Generic;
using System.Windows;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.DiagnosisInfo
{
	/// <summary>
	/// Source of the active or archived error log items of an application.
	/// </summary>
	public interface IDiagnosisErrorLogItemDialogContext
	{
		DiagnosisErrorLogItemMode Mode { get; }

		/// <summary>
		/// In archived mode only the items with a larger id, when given.
		/// </summary>
		IEnumerable<IDiagnosisErrorLogItem> GetLogItems(long? idsLargerThan = null);

		void ConfirmActiveSystemErrrors(Window owner);
	}
}
