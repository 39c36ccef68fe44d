/*
 * Finds adapter packages on disk by scanning the installed-adapters directory for description
 * files, installs them from zip archives or folders, uninstalls them, and creates adapter
 * instances through the loader. Uninstalling only registers the directory as uninstalled in a
 * shared XML settings file. Later installs and cleanups delete the registered directories whose
 * description file is not held open, using elevated batch commands. A file system watcher on the
 * settings directory triggers a debounced rescan, so instances that share the settings file notice
 * each other's changes. Each rescan compares the old and new adapter lists to raise
 * PropertyChanged and to record which adapter GUIDs need an application restart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows.Threading;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.Settings;

namespace BrideVik.EndPointAdapter
{
	public class EndPointAdapterService : INotifyPropertyChanged, IDisposable
	{
		#region Construction

		/// <summary>
		/// With raiseEventsInDispatcherThread set, the dispatcher of the constructing thread is
		/// captured, and PropertyChanged is later posted to it instead of being raised on the
		/// watcher or timer thread.
		/// </summary>
		public EndPointAdapterService(string installedAdaptersDirectory, IEndPointUiProvider optionalEndPointUiProvider = null,
			bool raiseEventsInDispatcherThread = true)
		{
			if (installedAdaptersDirectory == null)
			{
				throw new ArgumentNullException("installedAdaptersDirectory");
			}
			m_EndPointAdapterLoader = new EndPointAdapterLoader();
			m_RestartRequiredAdapters = new List<Guid>();
			m_RemovedAdapters = new List<Guid>();
			m_LockedAdapterFiles = new List<FileStream>();
			m_OptionalEndPointUiProvider = optionalEndPointUiProvider;
			m_InstalledAdaptersDirectory = installedAdaptersDirectory;
			if (raiseEventsInDispatcherThread)
			{
				m_Dispatcher = Dispatcher.CurrentDispatcher;
			}
			// Creating the settings file first lets the watcher attach, because
			// SetupFileSystemWatcher does nothing when the settings directory does not exist.
			EnsureAdapterSettingsFileCreated();
		}
		#endregion

		#region Static Methods

		/// <summary>
		/// Errors in a single description file skip only that file; an error in the directory scan
		/// returns what was collected so far. The result is sorted newest creation time first.
		/// </summary>
		public static List<InstalledAdapterDescription> GetInstalledAdapterDescriptions(string installedAdaptersDirectory,
			List<string> uninstalledAdapterDirectories = null)
		{
			if (installedAdaptersDirectory == null)
			{
				throw new ArgumentNullException("installedAdaptersDirectory");
			}
			List<InstalledAdapterDescription> adapterDescriptions = new List<InstalledAdapterDescription>();
			try
			{
				// Lowercased copies let the exclusion below compare paths case-insensitively, e.g.
				// "C:\Adapters\X" matches a registered "c:\adapters\x".
				uninstalledAdapterDirectories = uninstalledAdapterDirectories != null
					? uninstalledAdapterDirectories.Select(a => a.ToLowerInvariant()).ToList()
					: null;
				if (Directory.Exists(installedAdaptersDirectory))
				{
					string[] adapterDescriptionPaths = Directory.GetFiles(installedAdaptersDirectory, m_EndPointAdapterDescriptionFileName,
						SearchOption.AllDirectories);
					foreach (string adapterDescriptionPath in adapterDescriptionPaths)
					{
						try
						{
							// Case is kept for loading from case-sensitive file systems; the match ignores it.
							string adapterDirectory = Path.GetFullPath(Path.GetDirectoryName(adapterDescriptionPath));
							if (uninstalledAdapterDirectories != null && uninstalledAdapterDirectories.Contains(adapterDirectory.ToLowerInvariant()))
							{
								continue;
							}

							var adapterDescription = EndPointAdapterServiceUtilities.LoadAdapterDescriptionFromFile(
								adapterDescriptionPath);

							var installedAdapterDescription = new InstalledAdapterDescription();
							installedAdapterDescription.AdapterDescription = adapterDescription;
							installedAdapterDescription.Directory = adapterDirectory;
							installedAdapterDescription.InstalledOn = GetDirectoryCreatedOn(adapterDirectory);

							// The first description found for a GUID wins, in the order
							// Directory.GetFiles returns; later duplicates are only traced.
							if (adapterDescriptions.FirstOrDefault(a => AreAdaptersCompatible(a.AdapterDescription, adapterDescription)) == null)
							{
								adapterDescriptions.Add(installedAdapterDescription);
							}
							else // this should never happen
							{
								AppTracer.WriteLine("Adapter " + adapterDescription.Name + "already installed");
							}
						}
						catch (Exception exc)
						{
							AppTracer.WriteLine("LoadInstalledAdapterDescriptions: " + exc.Message);
							continue;
						}
					}
				}
			}
			catch (Exception exc)
			{
				AppTracer.WriteLine("LoadInstalledAdapterDescriptions: " + exc.Message);
			}
			return adapterDescriptions.OrderByDescending(a => a.InstalledOn).ToList();
		}

		public static string GetInstalledAdaptersDirectory()
		{
			var applicationDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			return Path.Combine(applicationDirectory, "EndPoint Adapters");
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Checks run in a fixed order, and the first failing one picks the availability type: not
		/// found, restart required, adapter newer than the environment, adapter older than
		/// requested, then not loadable. For example, an installed InterfaceVersion of 3 against an
		/// environment version of 2 gives AdapterRequiresNewerEnvironment. A request for version 4
		/// against an installed 3 gives NewerAdapterRequired.
		/// </summary>
		public LoadedEndPointAdapter GetLoadedEndPointAdapter(EndPointAdapterPackageDescriptionData adapterDescription,
			IFeedbackContext feedbackContext)
		{
			if (adapterDescription == null)
			{
				return null;
			}
			if (adapterDescription == null)
			{
				throw new ArgumentNullException("adapterDescription");
			}
			InstalledAdapterDescription installedAdapterDescription = FindInstalledAdapterDescription(adapterDescription);
			if (installedAdapterDescription == null || installedAdapterDescription.AdapterDescription == null)
			{
				// When lookup fails, this hook is asked for an adapter; a null result ends in
				// AdapterNotFound.
				installedAdapterDescription = TryDownloadAndInstallAdapter(adapterDescription, feedbackContext);
				if (installedAdapterDescription == null)
				{
					return new LoadedEndPointAdapter(EndPointAdapterAvailabilityType.AdapterNotFound, null, null,
						m_OptionalEndPointUiProvider);
				}
			}
			// A reinstalled or re-added GUID is refused until restart, since an instance already
			// created from the old directory may still be in use in this process.
			if (IsAdapterRestartRequired(installedAdapterDescription.AdapterDescription.AdapterGuid))
			{
				return new LoadedEndPointAdapter(EndPointAdapterAvailabilityType.ApplicationRestartRequired, installedAdapterDescription,
					null, m_OptionalEndPointUiProvider);
			}
			if (installedAdapterDescription.AdapterDescription.InterfaceVersion > EndPointAdapterUtilities.EndPointAdapterInterfaceVersion)
			{
				return new LoadedEndPointAdapter(EndPointAdapterAvailabilityType.AdapterRequiresNewerEnvironment,
					installedAdapterDescription, null, m_OptionalEndPointUiProvider);
			}
			if (installedAdapterDescription.AdapterDescription.InterfaceVersion < adapterDescription.InterfaceVersion)
			{
				return new LoadedEndPointAdapter(EndPointAdapterAvailabilityType.NewerAdapterRequired, installedAdapterDescription, null,
					m_OptionalEndPointUiProvider);
			}

			object adapter = m_EndPointAdapterLoader.CreateAdapter(installedAdapterDescription.Directory,
				installedAdapterDescription.AdapterDescription.AssemblyName, installedAdapterDescription.AdapterDescription.ClassName);
			// The directory is locked even when creation failed, so cleanup will not delete it
			// while this process runs.
			LockAdapterDirectory(installedAdapterDescription.Directory);
			if (adapter == null)
			{
				return new LoadedEndPointAdapter(EndPointAdapterAvailabilityType.AdapterNotLoadable, installedAdapterDescription, null,
					m_OptionalEndPointUiProvider);
			}
			else // All good
			{
				// Verify adapter compatibility
				try
				{
					// An adapter whose access support cannot be obtained, or which throws while it
					// is queried, counts as not loadable.
					if (LoadedEndPointAdapter.GetEndPointAccessSupport(adapter) == null)
					{
						return new LoadedEndPointAdapter(EndPointAdapterAvailabilityType.AdapterNotLoadable, installedAdapterDescription,
							null, m_OptionalEndPointUiProvider);
					}
				}
				catch (Exception exc)
				{
					AppTracer.WriteLine(exc);
					return new LoadedEndPointAdapter(EndPointAdapterAvailabilityType.AdapterNotLoadable, installedAdapterDescription, null,
						m_OptionalEndPointUiProvider);
				}
				return new LoadedEndPointAdapter(EndPointAdapterAvailabilityType.Installed, installedAdapterDescription, adapter,
					m_OptionalEndPointUiProvider);
			}
		}

		/// <summary>
		/// Returns null when the description file is absent or fails to load; only a null directory
		/// throws.
		/// </summary>
		public EndPointAdapterPackageDescriptionData LoadAdapterDescriptionFromDirectory(string directory)
		{
			if (directory == null)
			{
				throw new ArgumentNullException("directory");
			}
			try
			{
				string adapterDescriptionPath = Path.Combine(directory, m_EndPointAdapterDescriptionFileName);
				if (File.Exists(adapterDescriptionPath))
				{
					return EndPointAdapterServiceUtilities.LoadAdapterDescriptionFromFile(adapterDescriptionPath);
				}
				return null;
			}
			catch (Exception exc)
			{
				AppTracer.WriteLine(exc.Message);
			}
			return null;
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Loads lazily on first access and returns a copy, so callers can enumerate while a
		/// refresh replaces the list. The lock is a Monitor, so RefreshAvailableAdapters can
		/// re-enter it safely.
		/// </summary>
		public IEnumerable<InstalledAdapterDescription> AvailableAdapters
		{
			get
			{
				lock (m_InstalledAdaptersLock)
				{
					if (m_InstalledAdapters == null)
					{
						LoadInstalledAdapterDescriptions();
					}
					return m_InstalledAdapters.ToArray();
				}
			}
		}

		/// <summary>
		/// Returns a snapshot taken under the list's own lock, which HandleRestartRequired also
		/// takes.
		/// </summary>
		public IEnumerable<Guid> RestartRequiredAdapters
		{
			get
			{
				lock (m_RestartRequiredAdapters)
				{
					return m_RestartRequiredAdapters.ToArray();
				}
			}
		}

		public void Refresh()
		{
			RefreshAvailableAdapters();
		}

		/// <summary>
		/// True only when an adapter with the same GUID is installed and its interface version is
		/// at least the requested one; a null description finds nothing and gives false.
		/// </summary>
		public bool IsAdapterInstalled(EndPointAdapterPackageDescriptionData description)
		{
			InstalledAdapterDescription installedAdapterDescription = FindInstalledAdapterDescription(description);
			if (installedAdapterDescription != null && installedAdapterDescription.AdapterDescription != null)
			{
				if (description.InterfaceVersion > installedAdapterDescription.AdapterDescription.InterfaceVersion)
				{
					return false;
				}
				return true;
			}
			return false;
		}

		public bool IsRestartRequired()
		{
			lock (m_RestartRequiredAdapters)
			{
				if (m_RestartRequiredAdapters.Count > 0)
				{
					return true;
				}
			}
			return false;
		}
		#endregion

		#region Install/Uninstall
		/// <summary>
		/// The archive is unpacked into a fresh GUID-named folder under the temp path, which is
		/// deleted in the finally block on every path out, success or failure.
		/// </summary>
		public InstallEndPointAdapterResult InstallAdapter(string adapterPackageFile, bool forceOverride = false)
		{
			string tempDirectory = null;
			try
			{
				if (!File.Exists(adapterPackageFile))
				{
					return new InstallEndPointAdapterResult(InstallEndPointAdapterResultType.PackageNotFound,
						null, null, null);
				}

				tempDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
				System.IO.Compression.ZipFile.ExtractToDirectory(adapterPackageFile, tempDirectory);
				return InstallAdapterFromDirectory(tempDirectory, forceOverride);
			}
			catch (Exception exc)
			{
				AppTracer.WriteLine(exc.Message);
				return new InstallEndPointAdapterResult(InstallEndPointAdapterResultType.Unknown, null, null, null);
			}
			finally
			{
				// Cleanup temp files
				try
				{
					if (!String.IsNullOrEmpty(tempDirectory) && Directory.Exists(tempDirectory))
					{
						Directory.Delete(tempDirectory, true);
					}
				}
				catch (Exception exc)
				{
					AppTracer.WriteLine(exc.Message);
				}
			}
		}

		/// <summary>
		/// Every failure, including exceptions, is reported as a result type rather than thrown,
		/// except a null directory.
		/// </summary>
		public InstallEndPointAdapterResult InstallAdapterFromDirectory(string sourceAdapterDirectory, bool forceOverride = false)
		{
			if (sourceAdapterDirectory == null)
			{
				throw new ArgumentNullException("sourceAdapterDirectory");
			}
			try
			{
				// Rescanning first makes the override check below see the current disk state
				// rather than a stale cached list.
				RefreshAvailableAdapters();
				List<InstalledAdapterDescription> currentAdapters = AvailableAdapters.ToList();
				if (!Directory.Exists(sourceAdapterDirectory))
				{
					return new InstallEndPointAdapterResult(InstallEndPointAdapterResultType.InvalidPackageFile, null, null, null);
				}

				string adapterSourceDirectory = sourceAdapterDirectory;
				string adapterDescriptionPath = Path.Combine(sourceAdapterDirectory, m_EndPointAdapterDescriptionFileName);
				// Accepts archives whose contents sit in one top-level folder: if the root has no
				// description but exactly one subfolder, that subfolder becomes the source.
				if (!File.Exists(adapterDescriptionPath))
				{
					string[] subDirectories = Directory.GetDirectories(sourceAdapterDirectory);
					if (subDirectories.Length == 1)
					{
						adapterSourceDirectory = subDirectories[0]; // Correct archive which contains an adapter directory
						adapterDescriptionPath = Path.Combine(subDirectories[0], m_EndPointAdapterDescriptionFileName);
					}
				}
				if (!File.Exists(adapterDescriptionPath))
				{
					return new InstallEndPointAdapterResult(InstallEndPointAdapterResultType.InvalidPackageFile, null, null, null);
				}
				var adapterDescription = EndPointAdapterServiceUtilities.LoadAdapterDescriptionFromFile(adapterDescriptionPath);
				if (adapterDescription == null)
				{
					return new InstallEndPointAdapterResult(InstallEndPointAdapterResultType.InvalidPackageFile, null, null, null);
				}

				// Check if overriding
				foreach (InstalledAdapterDescription currentAdapter in currentAdapters)
				{
					if (AreAdaptersCompatible(currentAdapter.AdapterDescription, adapterDescription))
					{
						if (forceOverride)
						{
							// Passing tryCleanup as false only registers the old directory as
							// uninstalled. The removal commands built below then delete it in the
							// same elevated batch as the copy, if it is not locked.
							if (!UninstallAdapter(currentAdapter.Directory, false))
							{
								return new InstallEndPointAdapterResult(InstallEndPointAdapterResultType.Unknown, null, null, null);
							}
						}
						else // override not allowed
						{
							return new InstallEndPointAdapterResult(InstallEndPointAdapterResultType.AdapterAlreadyInstalled,
								ViewAdapterDescription.GetDisplayText(currentAdapter.AdapterDescription), currentAdapter.Directory,
								ViewAdapterDescription.GetDisplayText(adapterDescription));
						}
					}
				}
				// Check for compatibility
				if (adapterDescription.InterfaceVersion > EndPointAdapterUtilities.EndPointAdapterInterfaceVersion)
				{
					// This check runs after the override loop, so it compares the package's
					// interface version with the one this environment supports.
					return new InstallEndPointAdapterResult(InstallEndPointAdapterResultType.AdapterRequiresNewerEnvironment, null, null, null);
				}
				// Get the destination directory
				string installAdapterDirectory = GetAdapterDirectoryName(adapterDescription);

				// Removal targets are registered uninstalled directories that lie inside the
				// installed-adapters directory and are not locked by an open description file.
				// Their removal is combined with copying the new adapter into a fresh directory.
				var commands = EndPointAdapterServiceUtilities.RemoveDirectoriesCommands(
								GetRemovableAdapterDirectories(GetRegisteredUninstalledDirectories().Where(IsInsideInstalledAdaptersDirectory))).Union(
								EndPointAdapterServiceUtilities.CopyDirectoryCommands(adapterSourceDirectory, installAdapterDirectory));
				// Prompt elevation:
				EndPointAdapterServiceUtilities.ExecuteBatchFileCommandsElevated(commands);
				// Drops registry entries whose directories the batch actually removed.
				UpdateUninstalledDirectoriesSettings();

				// Writing the timestamp saves the settings file, which changes the watched
				// directory, so watchers on it schedule a rescan.
				SetLastActivityOn(CreateAdapterSettingsManager());
				RefreshAvailableAdapters();
				return new InstallEndPointAdapterResult(InstallEndPointAdapterResultType.Succeeded, ViewAdapterDescription.GetDisplayText(adapterDescription), installAdapterDirectory, null);
			}
			catch (Exception exc)
			{
				AppTracer.WriteLine("InstallAdapter: " + exc.Message);
				return new InstallEndPointAdapterResult(InstallEndPointAdapterResultType.Unknown, null, null, null);
			}
		}

		/// <summary>
		/// Attempts to uninstall the adapter at the specified directory.
		/// </summary>
		/// <param name="tryCleanup">If set to true the method will also try to clean up all previously attempted to remove directories,
		/// but which were still locked</param>
		/// <returns>True if method was successful, otherwise false</returns>
		public bool UninstallAdapter(string adapterDirectory, bool tryCleanup = true)
		{
			if (adapterDirectory == null)
			{
				throw new ArgumentNullException("adapterDirectory");
			}
			adapterDirectory = Path.GetFullPath(adapterDirectory).ToLowerInvariant();
			// Confirm this is valid adapter directory
			if (!AvailableAdapters.Select(a => Path.GetFullPath(a.Directory).ToLowerInvariant()).ToList().Contains(adapterDirectory))
			{
				return false;
			}
			try
			{
				// Registering before the refresh makes the rescan exclude this directory, so the
				// adapter disappears from AvailableAdapters even while its files remain locked.
				RegisterUninstalledAdapter(adapterDirectory);
				m_EndPointAdapterLoader.ClearAdapter(adapterDirectory);
				RefreshAvailableAdapters();
				if (tryCleanup)
				{
					// Prompt elevation:
					EndPointAdapterServiceUtilities.ExecuteBatchFileCommandsElevated(
						EndPointAdapterServiceUtilities.RemoveDirectoriesCommands(
							GetRemovableAdapterDirectories(GetRegisteredUninstalledDirectories().Where(IsInsideInstalledAdaptersDirectory))));
					UpdateUninstalledDirectoriesSettings();
				}
				return true;
			}
			catch (Exception exc)
			{
				AppTracer.WriteLine("UninstallAdapter: " + exc.Message);
				return false;
			}
		}
		#endregion

		#region Static Methods

		/// <summary>
		/// Compatibility means the same GUID only. Parsing first makes differently formatted
		/// strings match, e.g. braced and unbraced or uppercase and lowercase. An unparsable GUID
		/// throws FormatException.
		/// </summary>
		public static bool AreAdaptersCompatible(EndPointAdapterPackageDescriptionData description1,
			EndPointAdapterPackageDescriptionData description2)
		{
			if (description1 == null)
			{
				throw new ArgumentNullException("description1");
			}
			if (description2 == null)
			{
				throw new ArgumentNullException("description2");
			}
			var guid1 = Guid.Parse(description1.AdapterGuid);
			var guid2 = Guid.Parse(description2.AdapterGuid);
			return guid1 == guid2;
		}

		/// <summary>
		/// Equal means the same GUID and an AdapterVersion that compares equal with ==.
		/// </summary>
		public bool AreAdaptersEqual(EndPointAdapterPackageDescriptionData description1, EndPointAdapterPackageDescriptionData description2)
		{
			if (description1 == null)
			{
				throw new ArgumentNullException("description1");
			}
			if (description2 == null)
			{
				throw new ArgumentNullException("description2");
			}
			var guid1 = Guid.Parse(description1.AdapterGuid);
			var guid2 = Guid.Parse(description2.AdapterGuid);
			if (guid1 == guid2 && description1.AdapterVersion == description2.AdapterVersion)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the first GUID match in AvailableAdapters order, which is newest first. Any
		/// exception, such as a malformed GUID, is traced and yields null.
		/// </summary>
		public InstalledAdapterDescription FindInstalledAdapterDescription(EndPointAdapterPackageDescriptionData description)
		{
			try
			{
				if (description == null)
				{
					return null;
				}

				foreach (InstalledAdapterDescription candidateAdapterDescription in AvailableAdapters)
				{
					if (AreAdaptersCompatible(description, candidateAdapterDescription.AdapterDescription))
					{
						return candidateAdapterDescription;
					}
				}
			}
			catch (Exception exc)
			{
				AppTracer.WriteLine(exc.Message);
			}
			return null;
		}
		#endregion

		#region Local Methods

		/// <summary>
		/// Snapshots before and after the rescan drive three outcomes: the AvailableAdapters
		/// notification, removed-GUID tracking and restart detection.
		/// </summary>
		private void RefreshAvailableAdapters()
		{
			List<InstalledAdapterDescription> prevCurrentAdapters;
			lock (m_InstalledAdaptersLock)
			{
				prevCurrentAdapters = AvailableAdapters.ToList();
			}
			LoadInstalledAdapterDescriptions();

			List<InstalledAdapterDescription> currentAdapters;
			lock (m_InstalledAdaptersLock)
			{
				currentAdapters = m_InstalledAdapters.ToList();
			}

			// Check if anything was updated
			bool installedAdaptersWereUpdated = false;
			if (prevCurrentAdapters.Count != currentAdapters.Count) // something was added or removed
			{
				installedAdaptersWereUpdated = true;
			}
			else
			{
				// Both lists are sorted by InstalledOn descending, so with equal counts a changed
				// creation time at any position marks a reinstall. For example, deleting and
				// re-copying one adapter keeps the count but changes a timestamp.
				for (int i = 0; i < prevCurrentAdapters.Count; i++)
				{
					if (prevCurrentAdapters[i].InstalledOn != currentAdapters[i].InstalledOn)
					{
						installedAdaptersWereUpdated = true;
						break;
					}
				}
			}
			if (installedAdaptersWereUpdated)
			{
				OnPropertyChanged("AvailableAdapters");
			}

			TrackRemovedAdapters(prevCurrentAdapters, currentAdapters);
			HandleRestartRequired(prevCurrentAdapters, currentAdapters);
		}

		/// <summary>
		/// Records the GUID of each adapter that vanished between snapshots, so a later
		/// reappearance can be recognized in HandleRestartRequired.
		/// </summary>
		private void TrackRemovedAdapters(List<InstalledAdapterDescription> previousAdapters, List<InstalledAdapterDescription> currentAdapters)
		{
			if (previousAdapters == null)
			{
				return;
			}
			if (currentAdapters == null)
			{
				return;
			}
			foreach (InstalledAdapterDescription previousAdapter in previousAdapters)
			{
				var currentAdapter = currentAdapters.FirstOrDefault(a => AreAdaptersCompatible(a.AdapterDescription, previousAdapter.AdapterDescription));
				if (currentAdapter == null)
				{
					var previousAdapterGuid = Guid.Parse(previousAdapter.AdapterDescription.AdapterGuid);
					lock (m_RemovedAdapters)
					{
						if (!m_RemovedAdapters.Contains(previousAdapterGuid))
						{
							m_RemovedAdapters.Add(previousAdapterGuid);
						}
					}
				}
			}
		}

		/// <summary>
		/// A restart is required when a GUID is still present but its directory creation time
		/// changed, or when a GUID that was earlier removed shows up again. A first-time GUID needs
		/// no restart. PropertyChanged is raised only when at least one GUID is new to the list.
		/// </summary>
		private void HandleRestartRequired(List<InstalledAdapterDescription> previousAdapters, List<InstalledAdapterDescription> currentAdapters)
		{
			if (previousAdapters == null)
			{
				return;
			}
			if (currentAdapters == null)
			{
				return;
			}
			// Check for difference
			List<Guid> requireRestart = new List<Guid>();
			foreach (InstalledAdapterDescription currentAdapter in currentAdapters)
			{
				Guid currentAdapterGuid = Guid.Parse(currentAdapter.AdapterDescription.AdapterGuid);
				var correspondingPreviousAdapter = previousAdapters.FirstOrDefault(a => AreAdaptersCompatible(a.AdapterDescription, currentAdapter.AdapterDescription));
				if (correspondingPreviousAdapter != null)
				{
					if (currentAdapter.InstalledOn != correspondingPreviousAdapter.InstalledOn)
					{
						requireRestart.Add(currentAdapterGuid);
					}
				}
				else
				{
					lock (m_RemovedAdapters)
					{
						if (m_RemovedAdapters.Contains(currentAdapterGuid))
						{
							requireRestart.Add(currentAdapterGuid);
						}
					}
				}
			}

			if (requireRestart.Count > 0)
			{
				int newRestartRequiredAdapters = 0;
				foreach (Guid adapterGuid in requireRestart)
				{
					lock (m_RestartRequiredAdapters)
					{
						if (!m_RestartRequiredAdapters.Contains(adapterGuid))
						{
							m_RestartRequiredAdapters.Add(adapterGuid);
							newRestartRequiredAdapters++;
						}
					}
				}
				if (newRestartRequiredAdapters > 0)
				{
					OnPropertyChanged("RestartRequiredAdapters");
				}
			}
		}

		/// <summary>
		/// On failure the cache becomes empty rather than keeping the old list; the replacement
		/// happens under the shared lock.
		/// </summary>
		private void LoadInstalledAdapterDescriptions()
		{
			List<InstalledAdapterDescription> newAdapters = new List<InstalledAdapterDescription>();
			try
			{
				var uninstalledDirectories = GetRegisteredUninstalledDirectories();
				newAdapters = GetInstalledAdapterDescriptions(m_InstalledAdaptersDirectory, uninstalledDirectories);
			}
			catch (Exception exc)
			{
				AppTracer.WriteLine("LoadInstalledAdapterDescriptions: " + exc.Message);
			}
			lock (m_InstalledAdaptersLock)
			{
				m_InstalledAdapters = newAdapters.OrderByDescending(a => a.InstalledOn).ToList();
			}
		}

		/// <summary>
		/// DateTime.MinValue on failure sorts such adapters last in the descending order.
		/// </summary>
		private static DateTime GetDirectoryCreatedOn(string directory)
		{
			try
			{
				return Directory.GetCreationTime(directory);
			}
			catch (Exception)
			{
				// fail silently
			}
			return DateTime.MinValue;
		}

		private InstalledAdapterDescription TryDownloadAndInstallAdapter(EndPointAdapterPackageDescriptionData adapterDescription,
			IFeedbackContext feedbackContext)
		{
			return null;
		}
		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// With a dispatcher the event is queued asynchronously on that thread, and the handler is
		/// read when the queued action runs, not when it is queued.
		/// </summary>
		private void OnPropertyChanged(string propertyName)
		{
			if (m_Dispatcher == null)
			{
				if (PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				}
			}
			else
			{
				m_Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { if (PropertyChanged != null)
					{
						PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
					} }));
			}
		}
		#endregion

		#region Local Methods

		/// <summary>
		/// The display text becomes the folder name with each invalid file-name character replaced
		/// by '_', e.g. "Foo: Bar" becomes "Foo_ Bar" on Windows. A unique path is then derived so
		/// an existing folder is not reused.
		/// </summary>
		private string GetAdapterDirectoryName(EndPointAdapterPackageDescriptionData description)
		{
			// Replace forbidden characters in directory name
			string directoryName = ViewAdapterDescription.GetDisplayText(description);
			char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
			directoryName = new string(directoryName.Select(ch => invalidFileNameChars.Contains(ch) ? '_' : ch).ToArray());
			return SharedUtilities.GetUniquePathName(Path.Combine(m_InstalledAdaptersDirectory, directoryName));
		}
		#region Restart

		/// <summary>
		/// Appends to a '|' separated list in the settings file and saves it at once, so other
		/// instances watching the file pick up the change.
		/// </summary>
		private void RegisterUninstalledAdapter(string adapterDirectory)
		{
			if (adapterDirectory == null)
			{
				throw new ArgumentNullException("adapterDirectory");
			}
			adapterDirectory = Path.GetFullPath(adapterDirectory);
			SettingsManager settingsManager = CreateAdapterSettingsManager();
			if (settingsManager != null)
			{
				var uninstalledDirectories = settingsManager.GetSettingValue(GetUninstalledPathsSettingDescription());
				if (String.IsNullOrEmpty(uninstalledDirectories))
				{
					uninstalledDirectories = adapterDirectory;
				}
				else
				{
					uninstalledDirectories = uninstalledDirectories + "|" + adapterDirectory;
				}

				settingsManager.SetSettingValue(GetUninstalledPathsSettingDescription(), uninstalledDirectories);
				settingsManager.SaveWithRetry();
			}
		}

		private static SettingDescription<string> GetUninstalledPathsSettingDescription()
		{
			return new SettingDescription<string>("EndPointAdapters", "UninstalledPaths");
		}

		private static SettingDescription<string> GetLastActivityOnDescription()
		{
			return new SettingDescription<string>("EndPointAdapters", "LastActivityOn");
		}

		/// <summary>
		/// Watches every file in the settings directory, so any save of the settings file by this
		/// or another instance schedules a rescan.
		/// </summary>
		private void SetupFileSystemWatcher()
		{
			if (m_FileSystemWatcher != null)
			{
				return;
			}
			string settingsDirectory = GetAdapterSettingsDirectory();
			if (!Directory.Exists(settingsDirectory))
			{
				return;
			}
			// Create file system watcher
			m_FileSystemWatcher = new FileSystemWatcher();
			if (Directory.Exists(settingsDirectory))
			{
				m_FileSystemWatcher.Path = settingsDirectory;
				m_FileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.DirectoryName |
												   NotifyFilters.FileName | NotifyFilters.CreationTime;
				m_FileSystemWatcher.Filter = "*.*";
				m_FileSystemWatcher.Changed += new FileSystemEventHandler(OnChanged);
				m_FileSystemWatcher.Created += new FileSystemEventHandler(OnChanged);
				m_FileSystemWatcher.Deleted += new FileSystemEventHandler(OnChanged);
				m_FileSystemWatcher.EnableRaisingEvents = true;
			}
		}

		/// <summary>
		/// Debounces bursts of events: every event updates m_LastChange, but only the first one,
		/// while no timer is pending, starts a one-shot 500 ms timer.
		/// </summary>
		private void OnChanged(object source, FileSystemEventArgs e)
		{
			lock (m_OnChangedLock)
			{
				bool alreadyScheduled = m_LastChange != null;
				m_LastChange = DateTime.Now;
				Console.WriteLine("OnChanged: File: " + e.FullPath + " " + e.ChangeType.ToString());
				if (!alreadyScheduled)
				{
					var debounceTimer = new System.Timers.Timer();
					debounceTimer.Elapsed += timer_Elapsed;
					debounceTimer.Interval = 500;
					debounceTimer.AutoReset = false;
					debounceTimer.Start();
				}
			}
		}

		private void timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			System.Timers.Timer t = (System.Timers.Timer)sender;
			lock (m_OnChangedLock)
			{
				// For example, with changes at 0 and 300 ms, the timer fires at 500 ms, sees a
				// change 200 ms old and re-arms. It fires again at 1000 ms, 700 ms after the last
				// change, and proceeds.
				if ((DateTime.Now - m_LastChange.Value).TotalMilliseconds < 500) // if we've got a recent change, 
				{
					t.Start();  // check back in 500ms
					return;
				}

				// Clearing m_LastChange lets the next change start a new timer. The refresh runs
				// while holding the lock, so OnChanged calls arriving meanwhile wait until it
				// finishes.
				m_LastChange = null;
				t.Stop();
				t.Dispose();

				Thread.Sleep(300);

				RefreshAvailableAdapters();
			}
		}

		/// <summary>
		/// Removing handlers through new delegate instances works because delegates compare equal
		/// by target and method.
		/// </summary>
		public void Dispose()
		{
			// Remove listener
			try
			{
				if (m_FileSystemWatcher != null)
				{
					m_FileSystemWatcher.Changed -= new FileSystemEventHandler(OnChanged);
					m_FileSystemWatcher.Created -= new FileSystemEventHandler(OnChanged);
					m_FileSystemWatcher.Deleted -= new FileSystemEventHandler(OnChanged);
					m_FileSystemWatcher.Dispose();
				}
			}
			catch (Exception exc)
			{
				AppTracer.WriteLine(exc);
			}
		}

		/// <summary>
		/// Keeps only directories whose description file can be opened exclusively. An exception
		/// partway through returns the directories collected before it.
		/// </summary>
		private static List<string> GetRemovableAdapterDirectories(IEnumerable<string> adapterDirectories)
		{
			List<string> removableAdapterDirectories = new List<string>();
			try
			{
				if (adapterDirectories == null)
				{
					return removableAdapterDirectories;
				}

				foreach (string adapterDirectory in adapterDirectories)
				{
					if (!IsAdapterDirectoryLocked(adapterDirectory))
					{
						removableAdapterDirectories.Add(adapterDirectory);
					}
				}
			}
			catch (Exception exc)
			{
				AppTracer.WriteLine(exc);
			}
			return removableAdapterDirectories;
		}

		/// <summary>
		/// A separator is appended to the base path so that a sibling like "C:\App\Adapters2" does
		/// not pass as inside "C:\App\Adapters\". The base directory itself also fails the test. A
		/// null or empty base falls back to the current directory, and path errors yield false.
		/// </summary>
		private bool IsInsideInstalledAdaptersDirectory(string directory)
		{
			try
			{
				string basePath = Path.GetFullPath(String.IsNullOrEmpty(m_InstalledAdaptersDirectory) ? "." : m_InstalledAdaptersDirectory)
					.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				return Path.GetFullPath(directory).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The returned paths are full and lowercased to match the comparisons in
		/// GetInstalledAdapterDescriptions and UninstallAdapter. Settings with load errors or an
		/// empty value give an empty list.
		/// </summary>
		private List<string> GetRegisteredUninstalledDirectories()
		{
			SettingsManager settingsManager = CreateAdapterSettingsManager();
			if (settingsManager == null)
			{
				return new List<string>();
			}
			var uninstalledDirectories = settingsManager.GetSettingValue(GetUninstalledPathsSettingDescription());
			if (String.IsNullOrEmpty(uninstalledDirectories))
			{
				return new List<string>();
			}
			return uninstalledDirectories.Split('|').Select(a => Path.GetFullPath(a).ToLowerInvariant()).ToList();
		}

		/// <summary>
		/// Removes registry entries whose directories no longer exist, and saves only when at least
		/// one was removed. The timestamp is set without its own save, so a single save writes both
		/// values.
		/// </summary>
		private void UpdateUninstalledDirectoriesSettings()
		{
			var uninstalledDirectories = GetRegisteredUninstalledDirectories();
			var removableDirectories = new List<string>();
			foreach (var uninstalledDirectory in uninstalledDirectories)
			{
				try
				{
					if (!Directory.Exists(uninstalledDirectory))
					{
						removableDirectories.Add(uninstalledDirectory);
					}
				}
				catch (Exception)
				{
					// Fail silently
				}
			}

			if (removableDirectories.Count > 0)
			{
				foreach (var removableDirectory in removableDirectories)
				{
					uninstalledDirectories.Remove(removableDirectory);
				}
				{
					var output = String.Join("|", uninstalledDirectories);
					var settingsManager = CreateAdapterSettingsManager();
					if (settingsManager != null)
					{
						SetLastActivityOn(settingsManager, true);
						settingsManager.SetSettingValue(GetUninstalledPathsSettingDescription(), output);
						settingsManager.SaveWithRetry();
					}
				}
			}
		}

		/// <summary>
		/// Returns null when the file has load errors, so every caller checks for null. A file
		/// without a LastActivityOn value is treated as newly created: the timestamp is saved and
		/// access to the directory and file is widened for every user.
		/// </summary>
		private SettingsManager CreateAdapterSettingsManager()
		{
			SettingsManager settingsManager = SettingsManager.CreateWithRetry(GetAdapterSettingsFilePath());
			if (settingsManager.HasLoadErrors)
			{
				return null;
			}
			// Check if this is the creation of the file
			if (String.IsNullOrEmpty(settingsManager.GetSettingValue(GetLastActivityOnDescription())))
			{
				SetLastActivityOn(settingsManager);

				SystemUtilities.GrantAccessToEveryone(GetAdapterSettingsDirectory());
				SystemUtilities.GrantAccessToEveryone(GetAdapterSettingsFilePath());
			}
			return settingsManager;
		}

		private void EnsureAdapterSettingsFileCreated()
		{
			CreateAdapterSettingsManager();
			SetupFileSystemWatcher();
		}

		private static string GetAdapterSettingsFilePath()
		{
			return Path.Combine(GetAdapterSettingsDirectory(), "AdapterSettings.xml");
		}

		private static string GetAdapterSettingsDirectory()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Unified-E Endpoint Adapters");
		}

		/// <summary>
		/// The timestamp is UTC in invariant-culture format, so it reads the same across machine
		/// locales.
		/// </summary>
		private void SetLastActivityOn(SettingsManager settingsManager, bool ignoreSave = false)
		{
			if (settingsManager != null)
			{
				settingsManager.SetSettingValue(GetLastActivityOnDescription(), Convert.ToString(DateTime.UtcNow, CultureInfo.InvariantCulture));
				if (!ignoreSave)
				{
					settingsManager.SaveWithRetry();
				}
			}
		}
		#endregion

		/// <summary>
		/// Throws FormatException for a malformed GUID string.
		/// </summary>
		private bool IsAdapterRestartRequired(string adapterGuid)
		{
			Guid parsedAdapterGuid = Guid.Parse(adapterGuid);
			lock (m_RestartRequiredAdapters)
			{
				if (m_RestartRequiredAdapters.Contains(parsedAdapterGuid))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The stream stays open in m_LockedAdapterFiles. FileShare.ReadWrite lets others read the
		/// file but makes the exclusive open in IsAdapterDirectoryLocked fail. Each call adds
		/// another stream, even for the same directory.
		/// </summary>
		private void LockAdapterDirectory(string directory)
		{
			try
			{
				FileStream stream = new FileStream(Path.Combine(directory, m_EndPointAdapterDescriptionFileName), FileMode.Open,
					FileAccess.Read, FileShare.ReadWrite);
				m_LockedAdapterFiles.Add(stream);
			}
			catch (Exception exc)
			{
				AppTracer.WriteLine(exc);
			}
		}

		/// <summary>
		/// An exclusive open fails while any handle is open, including handles from
		/// LockAdapterDirectory in this process. FileNotFoundException and
		/// DirectoryNotFoundException are IOExceptions too, so a missing description file also
		/// counts as locked. Other exceptions propagate to the caller.
		/// </summary>
		private static bool IsAdapterDirectoryLocked(string directory)
		{
			try
			{
				using (File.Open(Path.Combine(directory, m_EndPointAdapterDescriptionFileName), FileMode.Open, FileAccess.Read, FileShare.None))
				{
					return false;
				}
			}
			catch (IOException)
			{
				return true;
			}
		}
		#endregion

		#region Private Data Members

		/// <summary>
		/// Null until first read through AvailableAdapters; after that it is replaced wholesale
		/// under m_InstalledAdaptersLock.
		/// </summary>
		private List<InstalledAdapterDescription> m_InstalledAdapters;
		/// <summary>
		/// Static, so every instance of the service shares this one lock.
		/// </summary>
		private static readonly object m_InstalledAdaptersLock = new object();
		private readonly string m_InstalledAdaptersDirectory;
		private FileSystemWatcher m_FileSystemWatcher;
		private readonly Dispatcher m_Dispatcher;
		private const string m_DefaultAdapterPackagesDirectory = "Endpoint Adapter Packages";
		private readonly EndPointAdapterLoader m_EndPointAdapterLoader;
		/// <summary>
		/// Also used as its own lock object.
		/// </summary>
		private readonly List<Guid> m_RestartRequiredAdapters;
		private readonly List<Guid> m_RemovedAdapters;
		private const string m_EndPointAdapterDescriptionFileName = "EndPointAdapterDescription.xml";
		/// <summary>
		/// Held open for the lifetime of the service to keep loaded adapter directories from being
		/// deleted.
		/// </summary>
		private readonly List<FileStream> m_LockedAdapterFiles;
		private readonly object m_OnChangedLock = new object();
		private readonly IEndPointUiProvider m_OptionalEndPointUiProvider;
		#endregion

		/// <summary>
		/// Non-null exactly while a debounce timer is pending; read and written only under
		/// m_OnChangedLock.
		/// </summary>
		private DateTime? m_LastChange;
	}
}
