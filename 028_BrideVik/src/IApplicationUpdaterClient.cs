using System;
using System.Windows;
using BrideVik.Settings;

namespace BrideVik
{
	/// <summary>
	/// The program that the application updater checks, downloads and installs updates for.
	/// </summary>
	public interface IApplicationUpdaterClient
	{
		Window MainWindow { get; }

		/// <summary>
		/// Software name asked for at the version info service.
		/// </summary>
		string InternalApplicationName { get; }

		string DisplayApplicationName { get; }

		Version CurrentVersion { get; }

		/// <summary>
		/// Directory the update setups are downloaded to.
		/// </summary>
		string UpdatesDirectory { get; }

		SettingsManager SettingsManager { get; }

		/// <summary>
		/// Prepares the program to be closed for the install; false cancels the install.
		/// </summary>
		bool PrepareInstall();

		void InstallCanceled();

		/// <summary>
		/// Closes the program, which then runs the setup file.
		/// </summary>
		void Close(string setupFile);
	}
}
