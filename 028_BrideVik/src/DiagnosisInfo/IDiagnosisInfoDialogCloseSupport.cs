using System;

namespace BrideVik.DiagnosisInfo
{
	/// <summary>
	/// Lets the owner of diagnosis dialogs close them, for example when the application changed.
	/// </summary>
	public interface IDiagnosisInfoDialogCloseSupport
	{
		event EventHandler CloseRequest;
	}
}
