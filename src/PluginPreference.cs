/*
 * Plugin preferences are registered in a collection while the plugin is being built. When the
 * collection loads, it binds the plugin and then gives each preference its owner and calls its
 * Load hook through reflection. A preference reads and writes plugin settings under keys prefixed
 * with its own name. Changes to Value are reported through the owner's PluginPreferenceChanged
 * event, which carries the plugin name.
 */
namespace Zalbevan
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;

    public class PluginPreferenceChangedEventArgs : EventArgs
    {
        public String PluginName { get; }
        public PluginPreference PluginPreference { get; }

        public PluginPreferenceChangedEventArgs(String pluginName, PluginPreference pluginPreference)
        {
            this.PluginName = pluginName;
            this.PluginPreference = pluginPreference;
        }
    }

    public class PluginPreferenceCollection : IEnumerable<PluginPreference>
    {
        /// <summary>
        /// Kept in insertion order, and enumeration returns the preferences in that order.
        /// </summary>
        private readonly List<PluginPreference> _preferences = new List<PluginPreference>();

        internal Plugin Plugin { get; private set; }

        public event EventHandler<PluginPreferenceChangedEventArgs> PluginPreferenceChanged;

        public void Add(PluginPreference pluginPreference)
        {
            pluginPreference.CheckNullArgument(nameof(pluginPreference));

            if (Exists(pluginPreference.Name))
            {
                throw new ArgumentException($"Preference with this name already exists: '{pluginPreference.Name}'", nameof(pluginPreference));
            }

            // Plugin is set only between Load and Unload, so preferences can be added only before
            // the collection is loaded or after it is unloaded.
            if (Plugin != null)
            {
                throw new InvalidOperationException($"Preferences must be added in plugin constructor");
            }

            _preferences.Add(pluginPreference);
        }

        public Boolean Exists(String name) => _preferences.Any(p => p.Name.EqualsNoCase(name));

        private void Load(Plugin plugin)
        {
            // Set before the loop so that each preference's Load can already reach the plugin
            // through Owner.
            this.Plugin = plugin;

            foreach (var preference in _preferences)
            {
                using (var reflect = new ReflectionClass<PluginPreference>(preference))
                {
                    // Owner has a private setter and Load is protected, so both are reached
                    // through reflection.
                    reflect.SetProperty("Owner", this);
                    reflect.CallMethod("Load");
                    reflect.Detach();
                }
            }
        }

        private void Unload()
        {
            foreach (var preference in _preferences)
            {
                preference.InvokeMethod("Unload");
            }

            // Cleared only after every preference has unloaded, so their Unload overrides can
            // still use Plugin to save settings.
            this.Plugin = null;
        }

        internal void RaiseChangedEvent(PluginPreference pluginPreference)
        {
            var handler = this.PluginPreferenceChanged;
            if (handler != null)
            {
                // Requires the collection to be loaded, because the event arguments read
                // Plugin.Name.
                Helpers.BeginInvoke(handler, this, new PluginPreferenceChangedEventArgs(this.Plugin.Name, pluginPreference));
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => _preferences.GetEnumerator();

        public IEnumerator<PluginPreference> GetEnumerator() => _preferences.GetEnumerator();
    }

    [DebuggerDisplay("Name {Name}, Value {Value}, Type {Type}")]
    public abstract class PluginPreference
    {
        private Object _value;

        protected PluginPreferenceCollection Owner { get; private set; }

        protected Plugin Plugin => this.Owner.Plugin;

        public PluginPreferenceType Type { get; }
        public String Name { get; }

        public Object Value
        {
            get => _value;
            protected set
            {
                // Object != compares references, so two separately built but equal strings, or two
                // boxed numbers, count as a change and raise the event again. Setting Value before
                // the owning collection has loaded fails, because GenerateChangedEvent goes
                // through Owner.
                if (_value != value)
                {
                    _value = value;
                    GenerateChangedEvent();
                }
            }
        }

        public String DisplayName { get; set; }
        public String Description { get; set; }
        public Boolean IsRequired { get; set; }

        /// <summary>
        /// By default a preference is valid whenever it has any value. Derived types may override
        /// this.
        /// </summary>
        public virtual Boolean IsValid => (Value != null);

        protected PluginPreference(PluginPreferenceType type, String name)
        {
            // Rejects an empty name as well as any spaces or punctuation other than '-' and '_'.
            if (!Regex.IsMatch(name, @"^[a-zA-Z0-9_\-]+$"))
            {
                throw new ArgumentException($"Preference name can contain only letters, numbers, dashes and underscores: '{name}'", nameof(name));
            }

            this.Type = type;
            this.Name = name;
        }

        protected virtual void Load()
        { }

        protected virtual void Unload()
        { }

        protected void GenerateChangedEvent() => Owner.RaiseChangedEvent(this);

        protected Boolean TryRestoreSetting(String settingName, out String settingValue)
        {
            return Plugin.TryGetPluginSetting(GetSettingName(settingName), out settingValue);
        }

        protected String RestoreSetting(String settingName, String defaultSettingValue)
        {
            return Plugin.TryGetPluginSetting(GetSettingName(settingName), out var settingValue) ? settingValue : defaultSettingValue;
        }

        protected Int32 RestoreSetting(String settingName, Int32 defaultSettingValue)
        {
            // A missing or unparsable value, such as "12x", yields the default.
            return Plugin.TryGetPluginSetting(GetSettingName(settingName), out var settingString) && Int32.TryParse(settingString, out var settingValue) ? settingValue : defaultSettingValue;
        }

        protected Boolean RestoreSetting(String settingName, Boolean defaultSettingValue)
        {
            return Plugin.TryGetPluginSetting(GetSettingName(settingName), out var settingString) && Boolean.TryParse(settingString, out var settingValue) ? settingValue : defaultSettingValue;
        }

        protected void SaveSetting(String settingName, String settingValue) => Plugin.SetPluginSetting(GetSettingName(settingName), settingValue);

        protected void SaveSetting(String settingName, Int32 settingValue) => SaveSetting(settingName, $"{settingValue}");

        /// <summary>
        /// Booleans are stored as "True" or "False", which Boolean.TryParse reads back.
        /// </summary>
        protected void SaveSetting(String settingName, Boolean settingValue) => SaveSetting(settingName, $"{settingValue}");

        protected void DeleteSetting(String settingName) => Plugin.DeletePluginSetting(GetSettingName(settingName));

        /// <summary>
        /// For example, preference "Acc" with setting "Value" uses the key "Preference_Acc_Value".
        /// </summary>
        private String GetSettingName(String settingName) => $"Preference_{Name}_{settingName}";
    }
}
