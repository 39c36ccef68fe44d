/*
 * Stores named string settings in an XML file, with typed access layered on top through extension
 * methods. SimpleSettingsManager keeps an in-memory copy of the settings, loaded from the file on
 * the first read. Each write reads the file again, changes or adds one entry, writes the whole
 * file back and then replaces the in-memory copy. Values flagged as sensitive pass through
 * SimpleEncryption on the way in and out, unless they are empty. Every read and write on any
 * instance runs under one static lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.MessageHandling.EmailNotification;

namespace BrideVik.ApplicationServer.Standard.SimpleSettings
{
  public static class SimpleSettingsAccessExtensions
  {
    /// <summary>
    /// Reads the raw string and converts it with the TypeDescriptor converter for T under the
    /// invariant culture; for example, "42" with T = int yields 42. A missing or empty value yields
    /// default(T), so 0 for int.
    /// </summary>
    public static T GetValueOrDefault<T>([NotNull] this ISimpleSettingsAccess settingsAccess, string name, bool isSensitive = false)
    {
      if (settingsAccess == null) { throw new ArgumentNullException(nameof(settingsAccess)); }

      string stringValue = settingsAccess.GetValueOrDefault(name, isSensitive, null);
      if (string.IsNullOrEmpty(stringValue))
      {
        return default(T);
      }
      return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, stringValue);
    }

    public static void SetValue<T>([NotNull] this ISimpleSettingsAccess settingsAccess, string name, T newValue, bool isSensitive = false)
    {
      if (settingsAccess == null) { throw new ArgumentNullException(nameof(settingsAccess)); }

      // Turns the value into text with the invariant culture before storing it; for example, the
      // double 1.5 becomes "1.5" whatever the current culture is.
      var stringValue = (string)Convert.ChangeType(newValue, typeof(string), CultureInfo.InvariantCulture);
      settingsAccess.SetValue(name, stringValue, isSensitive);
    }
  }

  public class SimpleSettingsManager : ISimpleSettingsAccess
  {
    /// <summary>
    /// Null until the first read or write; it then holds the last list loaded from or written to
    /// the file.
    /// </summary>
    private List<SimpleSettingValue> m_CachedSettingValues;
    private readonly string m_SettingsFilePath;
    public const string DefaultSettingsFileName = "Settings.xml";

    public SimpleSettingsManager(string fullFilePath)
    {
      m_SettingsFilePath = fullFilePath;
    }

    public string GetValueOrDefault(string name, bool isSensitive = false, string defaultValue = null)
    {
      lock (m_AccessLock)
      {
        EnsureCacheLoaded();

        // If several entries share a name, only the first one counts, both here and in SetValue.
        var settingValue = m_CachedSettingValues.FirstOrDefault(a => a.Name == name);
        if (settingValue == null)
        {
          return defaultValue;
        }
        string value = settingValue.Value;
        if (isSensitive && !string.IsNullOrEmpty(value))
        {
          // Only non-empty values are decrypted, because SetValue never encrypts empty ones.
          value = SimpleEncryption.DecryptString(value);
        }

        return value;
      }
    }

    public void SetValue(string name, string value, bool isSensitive = false)
    {
      lock (m_AccessLock)
      {
        // Starts from the file's current contents, not from the cache, and copies them into a new
        // list that can be changed.
        var settings = SimpleSettingsPersistence.ReadSettings(m_SettingsFilePath);
        List<SimpleSettingValue> newSettings;
        if (settings == null)
        {
          newSettings = new List<SimpleSettingValue>();
        }
        else
        {
          newSettings = new List<SimpleSettingValue>(settings);
        }

        var changedSetting = newSettings.FirstOrDefault(a => a.Name == name);
        if (changedSetting == null)
        {
          changedSetting = new SimpleSettingValue
          {
            Name = name
          };

          newSettings.Add(changedSetting);
        }

        if (isSensitive && !string.IsNullOrEmpty(value))
        {
          value = SimpleEncryption.EncryptString(value);
        }

        changedSetting.Value = value;

        // If the write throws, the exception leaves the method before the cache is replaced, so
        // the cache still holds the state of the file before the attempt.
        SimpleSettingsPersistence.WriteSettings(m_SettingsFilePath, newSettings);

        m_CachedSettingValues = newSettings;
      }
    }

    /// <summary>
    /// Static, so one lock is shared by every manager instance, whatever its file path.
    /// </summary>
    private static readonly object m_AccessLock = new object();

    private void EnsureCacheLoaded()
    {
      if (m_CachedSettingValues != null)
      {
        return;
      }

      // Any read or parse failure is swallowed, and the cache is then left as an empty list, so a
      // broken file reads as having no settings.
      try
      {
        var settings = SimpleSettingsPersistence.ReadSettings(m_SettingsFilePath);

        if (settings != null)
        {
          m_CachedSettingValues = settings.ToList();
        }
      }
      catch (Exception) // Cannot read for whatever reason, do not crash
      {
      }
      if (m_CachedSettingValues == null)
      {
        m_CachedSettingValues = new List<SimpleSettingValue>();
      }
    }
  }

  internal static class SimpleSettingsPersistence
  {
    public static void WriteSettings([NotNull] string filePath, [NotNull] IEnumerable<SimpleSettingValue> settings)
    {
      if (filePath == null) { throw new ArgumentNullException(nameof(filePath)); }
      if (settings == null) { throw new ArgumentNullException(nameof(settings)); }

      // Builds a root element named Settings with one Setting child per entry, holding the name
      // and value as attributes.
      var document = new XmlDocument();

      var settingsNode = document.CreateElement("Settings");

      document.AppendChild(settingsNode);

      foreach (var setting in settings)
      {
        var settingNode = document.CreateElement("Setting");
        settingNode.SetAttribute("name", setting.Name);
        settingNode.SetAttribute("value", setting.Value);
        settingsNode.AppendChild(settingNode);
      }
      try
      {
        SharedUtilities.EnsureDirectoryOfFileCreated(filePath);
        XmlUtilities.SaveSafely(document, filePath);
      }
      catch (Exception ex)
      {
        // Traces the failure and then rethrows it, so the caller still sees the error.
        AppTracer.WriteLine(ex);
        throw;
      }
    }

    public static IEnumerable<SimpleSettingValue> ReadSettings(string filePath)
    {
      var settings = new List<SimpleSettingValue>();
      // A file that does not exist yields an empty list, not null.
      if (!File.Exists(filePath))
      {
        return new List<SimpleSettingValue>();
      }

      var document = new XmlDocument();
      // Setting XmlResolver to null means no external resources referenced by the file are
      // resolved while it loads.
      document.XmlResolver = null;
      document.Load(filePath);

      var nodes = document.SelectNodes("/Settings/Setting");
      if (nodes != null)
      {
        foreach (var node in nodes.OfType<XmlElement>())
        {
          var setting = new SimpleSettingValue
          {
            Name = node.Attributes["name"].Value,
            Value = node.Attributes["value"].Value
          };
          settings.Add(setting);
        }
      }

      return settings;
    }
  }

  public class SimpleSettingValue
  {
    public string Name { get; set; }
    public string Value { get; set; }
  }
}
