using System;
using System.Globalization;
using System.Linq;
using System.ComponentModel;

namespace BrideVik.Settings
{
    /// <summary>
    /// Holds the value, name and default value of one setting.
    /// </summary>
    public sealed class SettingValue : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Gets whether the Value property has been initialized.
        /// </summary>
        internal bool IsValueInitialized { get; set; }

        /// <summary>
        /// Gets whether the default value of this setting has been registered (e.g. the DefaultValue property is valid).
        /// </summary>
        internal bool IsDefaultValueInitialized { get; private set; }

        /// <summary>
        /// Gets the name of this setting.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the group name of this setting.
        /// </summary>
        public string Group { get; private set; }


        /// <summary>
        /// Gets the default value of this setting. If the default value has not been registered, the property returns an empty string.
        /// </summary>
        public string DefaultValue
        {
            get { return m_DefaultValueProvider == null ? string.Empty : m_DefaultValueProvider.DefaultValueAsString; }
        }

        /// <summary>
        /// Reverts the value to that of the registered default value.
        /// </summary>
        public void ClearValue()
        {
            SetValue(DefaultValue);
        }

        private string m_Value;
        private IStringDefaultValueProvider m_DefaultValueProvider;

        /// <summary>
        /// Gets or sets the value of this setting. This property is thread-safe.
        /// </summary>
        public string Value
        {
            get
            {
                lock (this)
                {
                    return m_Value;
                }
            }
            set
            {
                // This is set even when the text is unchanged, so a later SetDefaultValueProvider
                // will not overwrite a value that was assigned explicitly.
                IsValueInitialized = true;

                bool isChanged = false;
                lock (this)
                {
                    // Assigning the same text again raises no notifications.
                    if (value != m_Value)
                    {
                        m_Value = value;
                        isChanged = true;
                    }
                }

                if (isChanged)
                {
                    // Copy the delegate first so the null check and the calls use the same
                    // subscriber list, even if a handler is removed on another thread in between.
                    // The events are raised outside the lock, so handler code never runs while the
                    // lock is held.
                    PropertyChangedEventHandler handler = PropertyChanged;
                    if (handler != null)
                    {
                        // Every typed property is read from m_Value, so one text change is
                        // reported under all four names.
                        handler(this, new PropertyChangedEventArgs("Value"));
                        handler(this, new PropertyChangedEventArgs("Int32Value"));
                        handler(this, new PropertyChangedEventArgs("SingleValue"));
                        handler(this, new PropertyChangedEventArgs("BooleanValue"));
                    }
                }
            }
        }
        /// <summary>
        /// Helper method for getting the setting value as the specified type.
        /// </summary>
        /// <typeparam name="T">The selected return type.</typeparam>
        public T GetValue<T>()
        {
            // Invariant culture makes the parsing independent of the panel's UI culture. For
            // example, "1.5" always gives 1.5f.
            return (T)TypeDescriptor.GetConverter(typeof(T))
                .ConvertFromString(null, CultureInfo.InvariantCulture, Value);
        }

        /// <summary>
        /// Helper property for accessing the setting value as an integer.
        /// </summary>
        public int Int32Value
        {
            get
            {
                return GetValue<int>();
            }
            set
            {
                SetValue<int>(value);
            }
        }

        /// <summary>
        /// Helper property for accessing the setting value as an float.
        /// </summary>
        public float SingleValue
        {
            get
            {
                return GetValue<float>();
            }
            set
            {
                SetValue<float>(value);
            }
        }

        /// <summary>
        /// Helper property for accessing the setting value as a Boolean.
        /// </summary>
        public bool BooleanValue
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue<bool>(value);
            }
        }

        /// <summary>
        /// Helper method for setting the setting value. Type is automatically converted to string.
        /// </summary>
        /// <typeparam name="T">Type of the new value</typeparam>
        /// <param name="newValue">New value</param>
        public void SetValue<T>(T newValue)
        {
            // Values are written with invariant culture so GetValue can read them back. For
            // example, 1.5f is stored as "1.5" and true as "True".
            Value = (string)Convert.ChangeType(newValue, typeof(string), CultureInfo.InvariantCulture);
        }

        #endregion Properties

        /// <summary>
        /// Defines the default value for this setting. The default value is used to determine which settings have been changed from their default values (e.g. for saving changed values only).
        /// </summary>
        public void SetDefaultValueProvider(IStringDefaultValueProvider defaultValueProvider)
        {
            if (defaultValueProvider == null)
            {
                throw new ArgumentNullException("defaultValueProvider");
            }

            m_DefaultValueProvider = defaultValueProvider;

            IsDefaultValueInitialized = true;

            // The default is applied only when no value has been assigned yet. An earlier
            // assignment always takes precedence.
            if (!IsValueInitialized)
            {
                SetValue(defaultValueProvider.DefaultValueAsString);
            }
        }

        /// <summary>
        /// Creates an instance of this class using the given name and group names.
        /// </summary>
        /// <param name="group">The settings group.</param>
        /// <param name="name">The settings name.</param>
        internal SettingValue(string group, string name)
        {
            Group = group;
            Name = name;

            IsDefaultValueInitialized = false;
            IsValueInitialized = false;
        }

        public SettingValue(SettingValue basedOnSettingValue)
        {
            if (basedOnSettingValue == null)
            {
                throw new ArgumentNullException("basedOnSettingValue");
            }
            // The source and its current value are captured before subscribing to its changes.
            m_BasedOnSettingValue = basedOnSettingValue;
            m_DefaultValueProvider = basedOnSettingValue.m_DefaultValueProvider;
            this.Value = basedOnSettingValue.Value;
            this.Group = basedOnSettingValue.Group;
            this.Name = basedOnSettingValue.Name;
            IsDefaultValueInitialized = true;
            IsValueInitialized = true;
            // This subscribes only to "Value" changes of the source. The WPF weak event manager
            // does not let the source keep this copy alive.
            PropertyChangedEventManager.AddHandler(m_BasedOnSettingValue, this.BasedOnPropertyChanged, "Value");
        }
        private SettingValue m_BasedOnSettingValue;
        private void BasedOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The copy follows the source on every change. A value written directly to the copy
            // stays only until the source changes again.
            this.Value = m_BasedOnSettingValue.Value;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
