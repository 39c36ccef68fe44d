using System;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BrideVik
{
    /// <summary>
    /// Helpers shared by the controls and the programs that use them.
    /// </summary>
    public static class SharedControlUtilities
    {
        /// <summary>
        /// An image of this assembly's _Resources folder, for example "error.png" or
        /// "_SectionInfoIcons\WarningHint.png".
        /// </summary>
        public static BitmapImage GetImageFromResource(string imageFile)
        {
            return UIUtilities.GetImageFromResource(Assembly.GetExecutingAssembly(), "_Resources/" + imageFile.Replace('\\', '/'));
        }

        /// <summary>
        /// Hardware rendering unless software rendering is asked for (for example on remote
        /// desktops, where it draws more reliably).
        /// </summary>
        public static void SetBestRenderingMode(bool useSoftwareRendering)
        {
            RenderOptions.ProcessRenderMode = useSoftwareRendering ? RenderMode.SoftwareOnly : RenderMode.Default;
        }
    }
}
