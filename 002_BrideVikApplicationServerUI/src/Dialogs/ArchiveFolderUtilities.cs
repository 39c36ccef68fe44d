/*
 * Opens a directory in the operating system shell, creating it first if it does not exist; any
 * failure from either step is written to the trace and not rethrown.
 */
namespace BrideVik.ApplicationServer.UI.Dialogs
{
	using System.IO;
	using App = BrideVik.ApplicationServer.UI.App;


	using System;
	using System.Diagnostics;

	internal static class ArchiveFolderUtilities
	{
		internal static void OpenFolder(string directory)
		{
			try
			{
				if (!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}

				Process.Start(directory);
			}
			catch (Exception exc)
			{
				AppTracer.WriteLine(exc);
			}
		}
	}
}
