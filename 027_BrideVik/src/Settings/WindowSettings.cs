using System.Windows;

namespace BrideVik.Settings
{
    /// <summary>
    /// The settings that keep a window's position, size and state, in one settings group.
    /// </summary>
    public sealed class WindowSettings
    {
        public WindowSettings(string group)
        {
            Position = new SettingDescription<string>(group, nameof(Position), null);
            Width = new SettingDescription<double>(group, nameof(Width), 0);
            Height = new SettingDescription<double>(group, nameof(Height), 0);
            State = new SettingDescription<WindowState>(group, nameof(State), WindowState.Normal);
        }

        public SettingDescription<string> Position { get; }
        public SettingDescription<double> Width { get; }
        public SettingDescription<double> Height { get; }
        public SettingDescription<WindowState> State { get; }
    }
}
