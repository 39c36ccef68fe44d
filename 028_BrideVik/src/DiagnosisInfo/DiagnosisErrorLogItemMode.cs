namespace BrideVik.DiagnosisInfo
{
	public enum DiagnosisErrorLogItemMode
	{
		ActiveErrors,
		ArchivedErrors
	}
}
