using System;
using System.Globalization;

namespace BrideVik.Settings
{
    /// <summary>
    /// Names one setting (group and key) and its typed default value.
    /// </summary>
    public sealed class SettingDescription<T> : IStringDefaultValueProvider
    {
        public SettingDescription(string group, string name, T defaultValue = default(T))
        {
            Group = group ?? throw new ArgumentNullException(nameof(group));
            Name = name ?? throw new ArgumentNullException(nameof(name));
            DefaultValue = defaultValue;
        }

        public string Group { get; }
        public string Name { get; }
        public T DefaultValue { get; }

        public string DefaultValueAsString
        {
            get { return (string)Convert.ChangeType(DefaultValue, typeof(string), CultureInfo.InvariantCulture); }
        }
    }
}
