using System.Windows.Input;

namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// Hidden key combinations of the main window: Ctrl+Shift+Alt+D writes the diagnosis reports,
    /// Ctrl+Shift+Alt+L steps to the next language.
    /// </summary>
    public static class KeyboardShortcuts
    {
        public static bool AreCreateDiagnosisReportKeysDown()
        {
            return AreModifiersDown() && Keyboard.IsKeyDown(Key.D);
        }

        public static bool AreSwitchLanguageKeysDown()
        {
            return AreModifiersDown() && Keyboard.IsKeyDown(Key.L);
        }

        private static bool AreModifiersDown()
        {
            return Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Alt);
        }
    }
}
