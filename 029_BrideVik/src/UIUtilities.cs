using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;

namespace BrideVik
{
    /// <summary>
    /// Helpers for the user interface: element tree searches, file dialogs, busy cursor, images
    /// and window placement.
    /// </summary>
    public static class UIUtilities
    {
        private static bool s_IsBusy;

        /// <summary>
        /// Shows the wait cursor; it ends by itself when the dispatcher becomes idle again, or at
        /// once with false.
        /// </summary>
        public static void SetBusyState(bool busy)
        {
            if (busy == s_IsBusy)
                return;

            s_IsBusy = busy;
            Mouse.OverrideCursor = busy ? Cursors.Wait : null;

            if (busy && Application.Current != null)
            {
                var timer = new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.ApplicationIdle,
                    (sender, args) =>
                    {
                        ((DispatcherTimer)sender).Stop();
                        SetBusyState(false);
                    }, Application.Current.Dispatcher);
                timer.Start();
            }
        }

        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null)
            {
                child = child is Visual || child is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(child)
                    : LogicalTreeHelper.GetParent(child);
                if (child is T parent)
                    return parent;
            }
            return null;
        }

        public static T FindLogicalParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null)
            {
                child = LogicalTreeHelper.GetParent(child) ?? (child as FrameworkElement)?.TemplatedParent;
                if (child is T parent)
                    return parent;
            }
            return null;
        }

        /// <summary>
        /// The first visual child of type T (with the given name, unless it is null), searched
        /// through the whole subtree or only among the direct children.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName, bool directChildrenOnly) where T : DependencyObject
        {
            if (parent == null)
                return null;

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match && (childName == null || (child as FrameworkElement)?.Name == childName))
                    return match;

                if (!directChildrenOnly)
                {
                    var found = FindChild<T>(child, childName, false);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The texts of the shared controls ("SharedControls.*", "SystemText.*"), embedded per
        /// language; the program adds them to its own text sources.
        /// </summary>
        public static IEnumerable<TextLanguageSource> GetTextLanguageSources()
        {
            var assembly = typeof(UIUtilities).Assembly;
            return new[]
            {
                new TextLanguageSource(TextLanguages.German, "_TextService.SharedControls-de-de.xml", TextLanguageSourceType.EmbeddedResource, assembly),
                new TextLanguageSource(TextLanguages.English, "_TextService.SharedControls-en-us.xml", TextLanguageSourceType.EmbeddedResource, assembly),
            };
        }

        /// <summary>
        /// A resource image of the assembly, path like "/_Resources/error.png".
        /// </summary>
        public static BitmapImage GetImageFromResource(Assembly assembly, string path)
        {
            path = path.Replace('\\', '/');
            if (!path.StartsWith("/"))
                path = "/" + path;

            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("pack://application:,,,/" + assembly.GetName().Name + ";component" + path, UriKind.Absolute);
            image.EndInit();
            return image;
        }

        /// <summary>
        /// The chosen file, or null when cancelled. Filters map a pattern such as "*.csv" to its
        /// description.
        /// </summary>
        public static string ShowOpenFileDialog(string title, IDictionary<string, string> filters, string initialDirectory)
        {
            var dialog = new OpenFileDialog { Title = title, Filter = GetFilter(filters), CheckFileExists = true };
            if (!string.IsNullOrEmpty(initialDirectory))
                dialog.InitialDirectory = initialDirectory;
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        public static string ShowOpenFileDialog(string title, string filterPattern, string filterDescription, string initialDirectory = null)
        {
            return ShowOpenFileDialog(title, new Dictionary<string, string> { { filterPattern, filterDescription } }, initialDirectory);
        }

        /// <summary>
        /// The chosen file, or null when cancelled.
        /// </summary>
        public static string SaveFileDialog(string title, IDictionary<string, string> filters, Window owner, string defaultFileName, string initialDirectory)
        {
            var dialog = new SaveFileDialog { Title = title, Filter = GetFilter(filters), FileName = defaultFileName ?? string.Empty, OverwritePrompt = true };
            if (!string.IsNullOrEmpty(initialDirectory))
                dialog.InitialDirectory = initialDirectory;
            return dialog.ShowDialog(owner) == true ? dialog.FileName : null;
        }

        /// <summary>
        /// Window placement as persisted in the settings: "left;top" in invariant culture.
        /// </summary>
        public static string GetWindowStartupPlacementAsString(int left, int top)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0};{1}", left, top);
        }

        public static bool GetWindowStartupPlacementFromString(string placement, out int left, out int top)
        {
            left = 0;
            top = 0;
            var parts = (placement ?? string.Empty).Split(';');
            return parts.Length == 2
                   && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out left)
                   && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out top);
        }

        /// <summary>
        /// True when the point lies in the working area of a screen.
        /// </summary>
        public static bool IsWindowOnScreen(int left, int top)
        {
            return WpfScreenHelper.Screen.AllScreens.Any(s => s.WorkingArea.Contains(new Point(left, top)));
        }

        private static string GetFilter(IDictionary<string, string> filters)
        {
            return string.Join("|", (filters ?? new Dictionary<string, string>()).Select(f => $"{f.Value} ({f.Key})|{f.Key}"));
        }
    }
}
