/*
 * Checks for an application update in the background when the client's settings allow automatic
 * checks, and walks the user from a found version through confirmation to installation. The
 * constructor removes old update files, creates a cancellation source and queues the search on the
 * main window's dispatcher, so it returns before any network work starts. SearchUpdateAsync
 * records the check time, skips a version the user already denied, asks the user, and then hands
 * over to ApplicationUpdater for installation. Dispose cancels the token that the running search
 * received.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace BrideVik
{
	/// <summary>
	/// A class that used to search for application updates in background.
	/// </summary>
	public sealed class ApplicationUpdateBackgroundSearcher : IDisposable
	{

		#region Constructors

		public ApplicationUpdateBackgroundSearcher(IApplicationUpdaterClient client)
		{
			if (client == null) throw new ArgumentNullException("client");

			m_ApplicationUpdaterClient = client;

			// When automatic checks are off, the constructor returns before the cancellation
			// source exists, so Dispose later finds it null and does nothing.
			if (client.SettingsManager.GetSettingValue(ApplicationUpdateSettings.AutomaticallyCheckForUpdates) == false)
			{
				return;
			}

			ApplicationUpdater.ClearPreviousUpdateFiles(client.UpdatesDirectory, client.CurrentVersion);

			m_CancellationTokenSource = new CancellationTokenSource();
			// The token is copied here, so the queued search keeps its own token even after
			// Dispose sets the field to null.
			var token = m_CancellationTokenSource.Token;

			// The lambda runs as an async Action, so no caller can observe its exceptions; the
			// catch below traces them instead of letting them surface on the dispatcher.
			m_ApplicationUpdaterClient.MainWindow.Dispatcher.BeginInvoke(
				new Action(async () =>
				{
					try
					{
						await SearchUpdateAsync(m_ApplicationUpdaterClient, token);
					}
					catch (Exception exc)
					{
						// Should never happen, but add a trace in case
						AppTracer.WriteLine(exc);
					}
				}));
		}

		#endregion // Constructors

		#region IDisposable implementation

		public void Dispose()
		{
			if (m_CancellationTokenSource != null)
			{
				try
				{
					// Cancelling before disposing lets a search still waiting on the token see the
					// cancellation.
					m_CancellationTokenSource.Cancel();
					m_CancellationTokenSource.Dispose();
				}
				catch (Exception)
				{
				}
				m_CancellationTokenSource = null;
			}
		}

		#endregion // IDisposable implementation

		#region Fields

		private CancellationTokenSource m_CancellationTokenSource;
		private readonly IApplicationUpdaterClient m_ApplicationUpdaterClient;

		#endregion // Fields

		#region Private Helpers
		
		private async Task SearchUpdateAsync(IApplicationUpdaterClient client, CancellationToken token)
		{
			var checkForUpdateResult = await ApplicationUpdater.CheckForUpdateAsync(
							m_ApplicationUpdaterClient.InternalApplicationName, m_ApplicationUpdaterClient.CurrentVersion, TextService.UiInstance.CurrentLanguage.Id, token);

			Web.Interfaces.SoftwareVersionInfo newSoftwareVersionInfo = null;
			// A null result or a failed result both leave the version info null, so nothing is
			// recorded and the user is not prompted.
			if (checkForUpdateResult != null && checkForUpdateResult.IsSucceeded)
			{
				newSoftwareVersionInfo = checkForUpdateResult.SoftwareVersionInfo;
			}

			if (newSoftwareVersionInfo != null)
			{
				client.SettingsManager.SetSettingValue(ApplicationUpdateSettings.LastCheckedOn, DateTime.Now);

				Version deniedVersion = null;
				string lastDeniedVersionString = this.m_ApplicationUpdaterClient.SettingsManager.GetSettingValue(ApplicationUpdateSettings.LastVersionDenied);
				if (!string.IsNullOrEmpty(lastDeniedVersionString))
				{
					deniedVersion = Version.Parse(lastDeniedVersionString);
				}

				// Version equality compares every component, so a denied "2.1" does not match a
				// new "2.1.0": the build is -1 in one and 0 in the other, and the user is asked
				// again.
				if (deniedVersion != null && deniedVersion == Version.Parse(newSoftwareVersionInfo.Version))
				{
					// Skip this
					return;
				}


				// A false answer ends the search without installing. The denied version is not
				// written here.
				bool shouldInstall = await ApplicationUpdater.ShowShouldInstallUpdateMessageBoxAsync(m_ApplicationUpdaterClient, TextService.UiInstance.CurrentLanguage.Id, newSoftwareVersionInfo);
				if (!shouldInstall)
				{
					return;
				}

				await ApplicationUpdater.InstallUpdateAsync(m_ApplicationUpdaterClient, newSoftwareVersionInfo);
			}


		}

		#endregion // Private Helpers
	}
}
