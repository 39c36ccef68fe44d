using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace BrideVik.Settings
{
    /// <summary>
    /// Keeps settings in an XML file of groups and keys:
    /// &lt;Settings&gt;&lt;Group Name="g"&gt;&lt;Setting Name="n" Value="v"/&gt;&lt;/Group&gt;&lt;/Settings&gt;.
    /// Each key has one <see cref="SettingValue"/> for the lifetime of the manager, so whoever holds
    /// it sees every change (set, reload) through its PropertyChanged. Only values that differ from
    /// their registered default are written.
    /// </summary>
    public sealed class SettingsManager
    {
        private const int m_RetryCount = 5;
        private const int m_RetryWaitInMilliseconds = 200;
        private const int m_SaveDelayInMilliseconds = 1000;

        private readonly string m_FilePath;
        private readonly bool m_ForceSaveToDisk;
        private readonly object m_Lock = new object();
        private readonly Dictionary<string, Dictionary<string, SettingValue>> m_Groups = new Dictionary<string, Dictionary<string, SettingValue>>();
        private Timer m_SaveTimer;
        private bool m_IsChanged;

        /// <param name="filePath">The settings file; a missing file is an empty set of settings.</param>
        /// <param name="context">Not used; kept for the callers that pass it.</param>
        /// <param name="forceSaveToDisk">When false, Save writes the file only when a value has changed.</param>
        public SettingsManager(string filePath, object context = null, bool forceSaveToDisk = true)
        {
            m_FilePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
            m_ForceSaveToDisk = forceSaveToDisk;
            Reload();
        }

        /// <summary>
        /// Creates the manager and loads again a few times while the file cannot be read (e.g. being
        /// written by another process).
        /// </summary>
        public static SettingsManager CreateWithRetry(string filePath)
        {
            var settingsManager = new SettingsManager(filePath);
            for (int i = 0; i < m_RetryCount && settingsManager.HasLoadErrors; i++)
            {
                Thread.Sleep(m_RetryWaitInMilliseconds);
                settingsManager.Reload();
            }
            return settingsManager;
        }

        /// <summary>
        /// True when the file exists but could not be read at the last load.
        /// </summary>
        public bool HasLoadErrors { get; private set; }

        public string FilePath => m_FilePath;

        public T GetSettingValue<T>(SettingDescription<T> description)
        {
            try
            {
                return GetSettingObject(description).GetValue<T>();
            }
            catch (Exception e) when (e is NotSupportedException || e is FormatException || e is ArgumentException)
            {
                // A stored text that does not fit the type counts as not set.
                return description.DefaultValue;
            }
        }

        public void SetSettingValue<T>(SettingDescription<T> description, T value)
        {
            GetSettingObject(description).SetValue(value);
        }

        /// <summary>
        /// The one <see cref="SettingValue"/> of the key, with the default of
        /// <paramref name="description"/> registered.
        /// </summary>
        public SettingValue GetSettingObject<T>(SettingDescription<T> description)
        {
            if (description == null)
                throw new ArgumentNullException(nameof(description));

            SettingValue settingValue;
            lock (m_Lock)
            {
                settingValue = GetOrAddValue(description.Group, description.Name);
            }
            if (!settingValue.IsDefaultValueInitialized)
                settingValue.SetDefaultValueProvider(description);
            return settingValue;
        }

        public IEnumerable<SettingValue> GetSettingObjects(string group)
        {
            lock (m_Lock)
            {
                return m_Groups.TryGetValue(group, out var values) ? values.Values.ToList() : new List<SettingValue>();
            }
        }

        /// <summary>
        /// True when a value is stored for the key, i.e. it was loaded or set and differs from its default.
        /// </summary>
        public bool HasSettingValue(string group, string name)
        {
            lock (m_Lock)
            {
                return m_Groups.TryGetValue(group, out var values) && values.TryGetValue(name, out var value) && IsStored(value);
            }
        }

        public void RemoveSettingsGroup(string group)
        {
            List<SettingValue> removed;
            lock (m_Lock)
            {
                if (!m_Groups.TryGetValue(group, out var values))
                    return;
                m_Groups.Remove(group);
                m_IsChanged = true;
                removed = values.Values.ToList();
            }
            // Holders of a removed value see it fall back to its default.
            foreach (var value in removed.Where(v => v.IsDefaultValueInitialized))
                value.ClearValue();
        }

        /// <summary>
        /// Reads the file again; held values take the stored text, or their default when the key is gone.
        /// </summary>
        public void Reload()
        {
            var stored = new Dictionary<Tuple<string, string>, string>();
            bool hasLoadErrors = false;
            try
            {
                if (File.Exists(m_FilePath))
                {
                    var document = XDocument.Load(m_FilePath);
                    foreach (var group in document.Root.Elements("Group"))
                        foreach (var setting in group.Elements("Setting"))
                            stored[Tuple.Create((string)group.Attribute("Name"), (string)setting.Attribute("Name"))] = (string)setting.Attribute("Value");
                }
            }
            catch (Exception e)
            {
                AppTracer.WriteLine("Settings file " + m_FilePath + " not loaded: " + e.Message);
                hasLoadErrors = true;
            }

            var updates = new List<Tuple<SettingValue, string, bool>>();
            lock (m_Lock)
            {
                HasLoadErrors = hasLoadErrors;
                // An unreadable file leaves the held values as they are.
                if (hasLoadErrors)
                    return;
                foreach (var values in m_Groups.Values)
                    foreach (var value in values.Values)
                    {
                        bool isStored = stored.TryGetValue(Tuple.Create(value.Group, value.Name), out string text);
                        updates.Add(Tuple.Create(value, text, isStored));
                    }
                foreach (var entry in stored)
                {
                    var value = GetOrAddValue(entry.Key.Item1, entry.Key.Item2);
                    if (!value.IsValueInitialized)
                        value.Value = entry.Value;
                }
            }
            // Assigned outside the lock, as handlers may call back into the manager.
            foreach (var update in updates)
            {
                if (update.Item3)
                    update.Item1.Value = update.Item2;
                else if (update.Item1.IsDefaultValueInitialized)
                    update.Item1.ClearValue();
            }
            lock (m_Lock)
            {
                m_IsChanged = false;
            }
        }

        public void Save()
        {
            lock (m_Lock)
            {
                if (!m_ForceSaveToDisk && !m_IsChanged)
                    return;

                var root = new XElement("Settings");
                foreach (var group in m_Groups.OrderBy(g => g.Key, StringComparer.Ordinal))
                {
                    var groupElement = new XElement("Group", new XAttribute("Name", group.Key));
                    foreach (var value in group.Value.Values.Where(IsStored).OrderBy(v => v.Name, StringComparer.Ordinal))
                    {
                        var settingElement = new XElement("Setting", new XAttribute("Name", value.Name));
                        string text = value.Value;
                        if (text != null)
                            settingElement.Add(new XAttribute("Value", text));
                        groupElement.Add(settingElement);
                    }
                    if (groupElement.HasElements)
                        root.Add(groupElement);
                }

                SharedUtilities.EnsureDirectoryOfFileCreated(m_FilePath);
                new XDocument(root).Save(m_FilePath);
                m_IsChanged = false;
            }
        }

        /// <summary>
        /// Saves, trying again a few times while the file is in use.
        /// </summary>
        public void SaveWithRetry()
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    Save();
                    return;
                }
                catch (IOException) when (i < m_RetryCount)
                {
                    Thread.Sleep(m_RetryWaitInMilliseconds);
                }
            }
        }

        /// <summary>
        /// Saves a moment later, so that several changes in a row are written once.
        /// </summary>
        public void SaveDelayed()
        {
            lock (m_Lock)
            {
                if (m_SaveTimer == null)
                    m_SaveTimer = new Timer(OnSaveTimer);
                m_SaveTimer.Change(m_SaveDelayInMilliseconds, Timeout.Infinite);
            }
        }

        private void OnSaveTimer(object state)
        {
            try
            {
                SaveWithRetry();
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
            }
        }

        private SettingValue GetOrAddValue(string group, string name)
        {
            if (!m_Groups.TryGetValue(group, out var values))
            {
                values = new Dictionary<string, SettingValue>();
                m_Groups.Add(group, values);
            }
            if (!values.TryGetValue(name, out var value))
            {
                value = new SettingValue(group, name);
                value.PropertyChanged += OnValueChanged;
                values.Add(name, value);
            }
            return value;
        }

        private void OnValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                lock (m_Lock)
                {
                    m_IsChanged = true;
                }
            }
        }

        private static bool IsStored(SettingValue value)
        {
            return value.IsValueInitialized && (!value.IsDefaultValueInitialized || value.Value != value.DefaultValue);
        }
    }
}
