/*
 * Tests the settings manager against a file in a new temporary folder. Values written by one
 * manager are read by another, and a held setting object follows reloads, local sets and group
 * removal. A truncated file falls back to the defaults and reports load errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrideVik.Settings;
using Xunit;

namespace BrideVik.Tests.Foundation
{
    public class SettingsManagerTests
    {
        /// <summary>
        /// The defaults 9000 and Monday are what GetSettingValue returns while no value is stored.
        /// </summary>
        private static readonly SettingDescription<int> Port = new SettingDescription<int>("General", "PortNumber", 9000);
        private static readonly SettingDescription<DayOfWeek> Day = new SettingDescription<DayOfWeek>("General", "Day", DayOfWeek.Monday);

        private static string NewFile() => Path.Combine(Path.GetTempPath(), "BrideVikTests", Guid.NewGuid().ToString("N"), "Settings.xml");

        [Fact]
        public void SettingsAreSavedReloadedAndChangesRaisedOnTheHeldValue()
        {
            string file = NewFile();
            var writer = new SettingsManager(file);
            Assert.Equal(9000, writer.GetSettingValue(Port));
            // Reading the default returns it without storing it, so HasSettingValue stays false.
            Assert.False(writer.HasSettingValue("General", "PortNumber"));
            writer.SetSettingValue(Port, 9443);
            writer.SetSettingValue(Day, DayOfWeek.Friday);
            writer.Save();

            var reader = new SettingsManager(file);
            Assert.False(reader.HasLoadErrors);
            Assert.Equal(9443, reader.GetSettingValue(Port));
            Assert.Equal(DayOfWeek.Friday, reader.GetSettingValue(Day));

            // The object returned here is kept across Reload, SetSettingValue and
            // RemoveSettingsGroup. The assertions read its value instead of asking the manager
            // again.
            var held = reader.GetSettingObject(Port);
            var changes = new List<string>();
            held.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            writer.SetSettingValue(Port, 9500);
            writer.Save();
            reader.Reload();
            Assert.Equal(9500, held.Int32Value);
            Assert.Contains("Value", changes);

            reader.SetSettingValue(Port, 9600);
            Assert.Same(held, reader.GetSettingObject(Port));
            Assert.Equal(9600, held.Int32Value);

            reader.RemoveSettingsGroup("General");
            // Removing the group drops the stored value, so the held object falls back to the
            // default 9000.
            Assert.Equal(9000, held.Int32Value);
            Assert.False(reader.HasSettingValue("General", "PortNumber"));
        }

        [Fact]
        public void UnreadableFileIsReportedAndDefaultsAreUsed()
        {
            string file = NewFile();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The element is left unterminated, so XML parsing fails.
            File.WriteAllText(file, "<Settings><Group");

            var settings = SettingsManager.CreateWithRetry(file);

            Assert.True(settings.HasLoadErrors);
            Assert.Equal(9000, settings.GetSettingValue(Port));
        }
    }
}
