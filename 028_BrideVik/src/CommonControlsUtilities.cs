/*
 * Saves and restores window placement, and the state of splitter panels and view panels, through a
 * SettingsManager. Window placement is stored as a position string, a width, a height and a state,
 * and is applied back only when the saved position parses and lies on screen. Panel states
 * round-trip through a settings group named by the private fields, which each Load and Save pair
 * shares. The window settings are saved with a delay, while the panel states are saved immediately
 * with retry.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace BrideVik
{
	/// <summary>
	/// Some utility methods used in the common controls library.
	/// </summary>
    public static class CommonControlsUtilities
    {
		#region Private Fields

		/// <summary>
		/// The group names tie each Save method to its Load method, so renaming one breaks reading
		/// back previously stored states.
		/// </summary>
		private static string m_SplitterPanelGroupName = "SplitterPanel";
		private static string m_ViewPanelGroupName = "ViewPanel";
       
		#endregion
		#region Public methods

		/// Applies the window settings
		/// ignoreWidth and ignoreHeight helping when setting Width and Height not fullscreen or minimized when dialog loaded
		public static void ApplyWindowSettings(Settings.SettingsManager settingsManager, ExtendedWindow window, Settings.WindowSettings windowSettings, bool ignoreWidth = false, bool ignoreHeight = false)
		{
			if (settingsManager == null) throw new ArgumentNullException("settingsManager");
			if (window == null) throw new ArgumentNullException("window");
			if (windowSettings == null) throw new ArgumentNullException("windowSettings");

			// Sizing
			var width = settingsManager.GetSettingValue(windowSettings.Width);
			var height = settingsManager.GetSettingValue(windowSettings.Height);
			var state = settingsManager.GetSettingValue(windowSettings.State);

			var position = settingsManager.GetSettingValue(windowSettings.Position);
			// With no stored position and both sizes zero, nothing was ever saved, so the window
			// keeps its own startup location and no corner or on-screen adjustment is applied.
			if (string.IsNullOrEmpty(position) && width == 0 && height == 0)
			{
				return;
			}

			var top = 0;
			var left = 0;

			// An unparsable or off-screen position falls back to centering on screen, and the
			// stored size and state are then not applied at all.
			if (!string.IsNullOrEmpty(position) && UIUtilities.GetWindowStartupPlacementFromString(position, out left, out top))
			{
				if (UIUtilities.IsWindowOnScreen(left, top))
				{
					window.WindowStartupLocation = WindowStartupLocation.Manual;
					window.Left = left;
					window.Top = top;
					// When both ignore flags are true, only the location is restored, and size and
					// state stay as the window defines them.
					if (!ignoreHeight || !ignoreWidth)
					{
						if (!ignoreWidth) { window.Width = width; }
						if (!ignoreHeight) { window.Height = height; }
						// Any stored state other than Maximized, including Minimized, is restored
						// as Normal, so a window never starts minimized.
						if (state != WindowState.Maximized)
						{
							window.WindowState = WindowState.Normal;
						}
						else
						{
							window.WindowState = WindowState.Maximized;
						}
					}

				}
				else
				{
					window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				}
			}
			else
			{
				window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}

			window.RemoveWindows11Corners();
			WpfScreen.EnsureTopLeftOnScreen(window);
		}


		/// <summary>
		/// Save the Window Settings
		/// </summary>
		public static void SaveWindowSettings(Settings.SettingsManager settingsManager, Window window, Settings.WindowSettings windowSettings)
		{
			if (window == null) throw new ArgumentNullException("window");
			if (windowSettings == null) throw new ArgumentNullException("windowSettings");

			Rect rect;

			// For a maximized or minimized window, RestoreBounds gives the normal-size rectangle,
			// so reopening in Normal state uses the size the user last had.
			if (window.WindowState != WindowState.Normal)
			{
				rect = window.RestoreBounds;
			}
			else
			{
				rect = new Rect(new Point(window.Left, window.Top), new Size(window.Width, window.Height));
			}

			// A rectangle without a positive width and height, such as an empty RestoreBounds, is
			// skipped, so earlier valid settings are kept.
			if (rect.Width > 0 && rect.Height > 0)
			{
				// Convert.ToInt32 rounds half to even, so a left of 10.5 is stored as 10 and 11.5
				// as 12.
				var placementCodeStr = UIUtilities.GetWindowStartupPlacementAsString(Convert.ToInt32(rect.Left), Convert.ToInt32(rect.Top));

				settingsManager.SetSettingValue(windowSettings.Position, placementCodeStr);
				settingsManager.SetSettingValue(windowSettings.Width, rect.Width);
				settingsManager.SetSettingValue(windowSettings.Height, rect.Height);
				// Minimized is stored as it is, but ApplyWindowSettings turns it into Normal.
				settingsManager.SetSettingValue(windowSettings.State, window.WindowState);
				settingsManager.SaveDelayed();
			}
		}

		public static void LoadSplitterPanelStorage(Settings.SettingsManager settingsManager)
		{
			// Load all states
			var values = settingsManager.GetSettingObjects(m_SplitterPanelGroupName);
			foreach (var value in values)
			{
				// Entries that FromPersistenceString cannot turn into a state come back null and
				// are skipped.
				var state = SplitterPanelState.FromPersistenceString(value.Value);
				if (state != null)
				{
					SplitterPanelStateStorage.SaveState(value.Name, state);
				}
			}
		}

		public static void SaveSplitterPanelStorage(Settings.SettingsManager settingsManager)
		{
			if (settingsManager == null) throw new ArgumentNullException("settingsManager");

			// Save all states as settings
			var states = SplitterPanelStateStorage.GetAllStates();
			foreach (var state in states)
			{
				var key = state.Key;
				var value = state.Value;
				// Each panel key becomes a setting name inside the splitter group, which
				// LoadSplitterPanelStorage reads back by that group.
				settingsManager.SetSettingValue(new Settings.SettingDescription<string>(m_SplitterPanelGroupName, key, null), value.ToPersistenceString());
			}

			// Save immediatly to ensure settings are stored in case the application terminates
			try
			{
				settingsManager.SaveWithRetry();
			}
			catch (Exception exc)
			{
				AppTracer.WriteLine(exc);
				Debug.Assert(false);
			}
		}

		public static void LoadViewPanelStorage(Settings.SettingsManager settingsManager)
		{
			// Load all states
			var values = settingsManager.GetSettingObjects(m_ViewPanelGroupName);
			foreach (var value in values)
			{
				try
				{
					// bool.Parse accepts only "True" or "False", ignoring case and surrounding
					// whitespace. A bad entry throws and is traced, and the loop continues with
					// the next entry.
					var state = bool.Parse(value.Value);
					ViewPanelStateStorage.SaveIsExpanded(value.Name, state);
				}
				catch (Exception exc)
				{
					AppTracer.WriteLine(exc);
					Debug.Assert(false);
				}
			}
		}

		public static void SaveViewPanelStorage(Settings.SettingsManager settingsManager)
		{
			if (settingsManager == null) throw new ArgumentNullException("settingsManager");

			// Save all states as settings
			var states = ViewPanelStateStorage.GetAllStates();
			foreach (var state in states)
			{
				var key = state.Key;
				var value = state.Value;
				settingsManager.SetSettingValue(new Settings.SettingDescription<string>(m_ViewPanelGroupName, key, null),
					value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}

			// Save immediatly to ensure settings are stored in case the application terminates
			try
			{
				settingsManager.SaveWithRetry();
			}
			catch (Exception exc)
			{
				AppTracer.WriteLine(exc);
				Debug.Assert(false);
			}
		}
		#endregion
	}
}
