/*
 * Event data for a plugin setting request: the request type, the plugin name, an optional setting
 * name, value and backup flag, and results that a handler fills in through SetValue and SetNames.
 */
namespace Zalbevan
{
    using System;

    public class PluginSettingRequestEventArgs : EventArgs
    {
        public PluginSettingRequestType RequestType { get; }

        public String PluginName { get; } = null;
        public String SettingName { get; } = null;
        public String SettingValue { get; private set; } = null;
        public Boolean BackupOnline { get; } = false;
        public Boolean SettingExists { get; private set; } = false;

        public String[] SettingNames { get; private set; } = null;

        public PluginSettingRequestEventArgs(PluginSettingRequestType requestType, String pluginName, String settingName = null, String settingValue = null, Boolean backupOnline = false)
        {
            this.RequestType = requestType;
            this.PluginName = pluginName;
            this.SettingName = settingName;
            this.SettingValue = settingValue;
            this.BackupOnline = backupOnline;
        }

        public void SetValue(Boolean settingExists, String settingValue)
        {
            this.SettingExists = settingExists;
            // A setting reported as missing always gets a null value, whatever text was passed.
            this.SettingValue = this.SettingExists == true ? settingValue : null;
        }

        public void SetNames(String[] settingNames)
        {
            // A null list is stored as an empty array, so readers need no null check after
            // SetNames; before SetNames is called, the property is still null.
            this.SettingNames = settingNames ?? Array.Empty<String>();
        }
    }
}
