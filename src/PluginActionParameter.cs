/*
 * Describes one value that a plugin action can take as its parameter. The value is stored as the
 * base Name. Every constructor passes true and a description to the base, and the description is
 * empty unless the last overload supplies one.
 */
namespace Zalbevan
{
    using System.Diagnostics;

    [DebuggerDisplay("Parameter '{Value}' DisplayName '{DisplayName}' GroupName '{GroupName}'")]
    public class PluginActionParameter : PluginActionBase<PluginActionParameter>
    {
        public override string ToString() => "Parameter '" + this.Value + "' DisplayName '" + this.DisplayName + "' GroupName '" + this.GroupName + "'";
        //
        public string Value
        {
            get => this.Name;
            // Value and Name share the same storage, so assigning either one changes the other.
            set => this.Name = value;
        }
        //
        public PluginActionParameter(string value, string displayName, string groupName)
           : base(true, value, displayName, "", groupName)
        { }
        /// <summary>
        /// The supported operating system defaults to ZalbevanOperatingSystem.All when it is not
        /// given.
        /// </summary>
        public PluginActionParameter(string value, string displayName, string groupName, string superGroupName)
           : base(true, value, displayName, "", groupName, superGroupName, ZalbevanOperatingSystem.All)
        { }
        public PluginActionParameter(string value, string displayName, string groupName, string superGroupName, ZalbevanOperatingSystem supportedOs)
           : base(true, value, displayName, "", groupName, superGroupName, supportedOs)
        { }
        public PluginActionParameter(string value, string displayName, string description, string groupName, string superGroupName, bool localize, DeviceType supportedDevices, ZalbevanOperatingSystem supportedOs)
           : base(true, value, displayName, description, groupName, superGroupName, supportedOs)
        {
            // Localization and supported devices are applied after base construction because the
            // base constructor chain used here does not take them.
            this.SetLocalize(localize);
            this.SetSupportedDevices(supportedDevices);
        }
        //
        public string GetDisplayName(PluginAction pluginAction) => pluginAction.IsCommand && pluginAction.IsResetAction() ? this.ResetDisplayName ?? pluginAction.GetResetDisplayName(this.DisplayName) ?? pluginAction.DisplayName : this.DisplayName;
    }
}
