/*
 * Downloads the setup file of one update version into its own directory under the updates folder
 * while a cancellable progress dialog is shown. GetDownloadedSetupFilePathAsync first recreates
 * the target directory, then starts a WebClient download whose completion event completes a
 * TaskCompletionSource. The dialog's task tracker awaits that same source. The progress handler
 * writes percentages into the dialog stored by SetDialog. An instance performs one download only;
 * on any failure or cancel, the method returns null instead of throwing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace BrideVik
{

	/// <summary>
	/// Download the new update from the download path of the version.
	/// </summary>
	public sealed class ApplicationUpdateDownloader
		: TaskExecution.ITaskExecutionDialogClient
	{
		#region Constructors

		public ApplicationUpdateDownloader(IApplicationUpdaterClient applicationUpdaterClient, Web.Interfaces.SoftwareVersionInfo softwareVersionInfo)
		{
			if (applicationUpdaterClient == null) throw new ArgumentNullException("applicationUpdaterClient");
			if (softwareVersionInfo == null) throw new ArgumentNullException("softwareVersionInfo");

			m_ApplicationUpdaterClient = applicationUpdaterClient;
			m_SoftwareVersionInfo = softwareVersionInfo;
		}

		#endregion // Constructors

		#region Fields

		private readonly IApplicationUpdaterClient m_ApplicationUpdaterClient;
		private readonly Web.Interfaces.SoftwareVersionInfo m_SoftwareVersionInfo;
		/// <summary>
		/// The only link between the WebClient completion event, the dialog's task tracker and the
		/// final result check.
		/// </summary>
		private TaskCompletionSource<bool> m_TaskCompletionSource;
		private TaskExecution.TaskExecutionDialog m_TaskExecutionDialog;
		private WebClient m_WebClient;

		#endregion // Fields

		#region Public API

		/// <summary>
		/// EN: Download the update from the download path
		/// returns:The downloaded .exe file path in the target directory
		/// </summary>
		public async Task<string> GetDownloadedSetupFilePathAsync()
		{
			// m_WebClient is assigned only once the download starts. A call that failed while
			// preparing the directory therefore leaves the instance usable again, but any call
			// after a started download throws.
			if (m_WebClient != null)
			{
				throw new NotSupportedException("This method may only run once. Please re-create a new instance of this class");
			}

			string targetFile;
			try
			{
				// Ensure the directory exists
				var targetDirectory = Path.Combine(m_ApplicationUpdaterClient.UpdatesDirectory, m_SoftwareVersionInfo.Version);
				if (Directory.Exists(targetDirectory))
				{
					Directory.Delete(targetDirectory, true);
				}

				// Exit when the older version still exists Directory 
				var deleteNotFinished = 0;
				// Directory deletion can finish after Delete returns. This waits at most 11 rounds
				// of 50 ms, about 550 ms, and then goes on to CreateDirectory regardless.
				while (Directory.Exists(targetDirectory))
				{
					Thread.Sleep(50);
					deleteNotFinished++;
					if (deleteNotFinished > 10)
						break;
				}

				Directory.CreateDirectory(targetDirectory);
				SystemUtilities.GrantAccessToEveryone(targetDirectory);

				// Uses the last segment of the download path as the file name, for example
				// "a/b/setup.exe" gives "setup.exe".
				var downLoadFile = m_SoftwareVersionInfo.DownloadPath.Split('/').Last();
				targetFile = Path.Combine(targetDirectory, downLoadFile);
			}
			catch (Exception exc)
			{
				AppTracer.WriteLine(exc);
				return null;
			}

			try
			{
				m_TaskCompletionSource = new TaskCompletionSource<bool>();

				m_WebClient = new WebClient();
				m_WebClient.DownloadProgressChanged += client_DownloadProgressChanged;
				m_WebClient.DownloadFileCompleted += client_DownloadFileCompleted;
				m_WebClient.DownloadFileAsync(new Uri(m_SoftwareVersionInfo.DownloadPath), targetFile);

				// Show the dialog
				var taskTracker = new Func<Task<TaskExecution.TaskExecutionResult>>(async () =>
				{
					bool success = true;
					try
					{
						// If the source faults or is cancelled, the await throws and success
						// becomes false, which reports an error to the dialog.
						success = await m_TaskCompletionSource.Task;
					}
					catch (Exception)
					{
						// Possibly canceled: success = false
					}

					if (success)
					{
						return new TaskExecution.TaskExecutionResult(TaskExecution.TaskExecutionResultType.Succeeded, null);
					}
					else
					{
						// Do not display a message at this point
						return new TaskExecution.TaskExecutionResult(TaskExecution.TaskExecutionResultType.Error, TextService.GetUiText("SharedControls.ApplicationUpdater.NewUpdateAvailable.UpdateAborted"));
					}
				});
				TaskExecution.TaskExecutionDialog.ShowDialog(m_ApplicationUpdaterClient.MainWindow, 
					TextService.GetUiText("SharedControls.ApplicationUpdater.DownloadUpdate.Title"), 
					TextService.UiInstance.GetParametrizedText("SharedControls.ApplicationUpdater.DownloadUpdate.Progress", m_ApplicationUpdaterClient.DisplayApplicationName, 0),
					taskTracker, TaskExecution.CloseButtonType.Cancel, false, true, this, false);

				var downloaded = false;
				// If the dialog has closed, for example through Cancel, before the download
				// completes, the source is still pending and the method returns null without
				// awaiting it.
				if (m_TaskCompletionSource.Task.IsCompleted)
				{
					downloaded = await m_TaskCompletionSource.Task;
				}

				return downloaded ? targetFile : null;
			}
			catch (Exception exc)
			{
				AppTracer.WriteLine(exc);
				return null;
			}
			finally
			{
				if (m_WebClient != null)
				{
					// The client is disposed on every exit, including the early null returns
					// inside this try.
					m_WebClient.Dispose();
				}
			}
		}

		#endregion // Public API

		#region Event Handlers

		//When the file download progress changed display the progress in dialog
		private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			var receivedBytes = e.BytesReceived;
			var totalBytes = e.TotalBytesToReceive;
			// Integer percentage, for example 512 of 2048 bytes gives 51200 / 2048 = 25. A total
			// of zero or below, meaning the size is unknown, shows 0.
			var progress = totalBytes > 0 ? (receivedBytes * 100) / totalBytes : 0;

			// Until SetDialog has stored a dialog, progress events are ignored.
			if (m_TaskExecutionDialog != null)
			{
				var text = TextService.UiInstance.GetUiString("SharedControls.ApplicationUpdater.DownloadUpdate.Progress", m_ApplicationUpdaterClient.DisplayApplicationName, progress);
				m_TaskExecutionDialog.UpdateCurrentText(text);
			}
		}

		//When the file download completed close the dialog
		private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			// Sets the result at most once. A cancelled or failed download yields false, and only
			// a clean completion yields true.
			if (!m_TaskCompletionSource.Task.IsCompleted)
			{
				try
				{
					// Close the dialog by passing the result.
					var result = (e.Cancelled == false && e.Error == null);
					m_TaskCompletionSource.SetResult(result);
				}
				catch (Exception)
				{
				}
			}
		}

		#endregion // Event Handlers

		#region Internals

		public void SetDialog(TaskExecution.TaskExecutionDialog dialog)
		{
			m_TaskExecutionDialog = dialog;
		}
		#endregion // Internals
	}
}
