namespace Zalbevan
{
    /// <summary>
    /// Base for commands whose behaviour comes from plugin overrides (see PluginDynamicAction).
    /// </summary>
    public abstract class PluginDynamicCommand : PluginDynamicAction
    {
        /// <summary>
        /// For a command with parameters, added with AddParameter.
        /// </summary>
        protected PluginDynamicCommand(DeviceType supportedDevices = DeviceType.All)
           : base(true, false, supportedDevices)
        { }
        /// <summary>
        /// For a command without parameters.
        /// </summary>
        protected PluginDynamicCommand(string displayName, string description, string groupName, DeviceType supportedDevices = DeviceType.All)
           : base(true, false, displayName, description, groupName, supportedDevices)
        { }
    }
}
