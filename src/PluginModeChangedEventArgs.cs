namespace Zalbevan
{
    using System;

    /// <summary>
    ///  Holds information about plugin mode change event.
    /// </summary>
    public class PluginModeChangedEventArgs : EventArgs
    {
        /// <summary>
        ///  Gets current plugin object.
        /// </summary>
        public Plugin Plugin { get; }

        /// <summary>
        ///  Gets new selected main mode.
        /// </summary>
        public PluginMode Mode { get; }

        /// <summary>
        ///  Gets new selected sub mode.
        /// </summary>
        public PluginMode SubMode { get; }

        /// <summary>
        ///  Gets  sub mode or else main mode for plugins without sub modes.
        /// </summary>
        public PluginMode ModeOrSubMode => this.SubMode ?? this.Mode;

        /// <summary>
        ///  Initializes a new instance of the PluginModeChangedEventArgs class.
        /// </summary>
        /// <param name="plugin"> Current plugin object. </param>
        /// <param name="mode"> New selected main mode. </param>
        /// <param name="subMode"> New selected sub mode. </param>
        public PluginModeChangedEventArgs(Plugin plugin, PluginMode mode, PluginMode subMode)
        {
            // Values are stored as passed; SubMode may be null, which makes ModeOrSubMode fall
            // back to Mode.
            this.Plugin = plugin;
            this.Mode = mode;
            this.SubMode = subMode;
        }
    }

    /// <summary>
    ///  Holds information about plugin generic action request event.
    /// </summary>
    public class ExecuteGenericActionRequestEventArgs : EventArgs
    {
        /// <summary>
        ///  Gets current plugin object.
        /// </summary>
        public Plugin Plugin { get; }

        /// <summary>
        ///  Gets action name.
        /// </summary>
        public String ActionName { get; }

        /// <summary>
        ///  Gets action parameter value.
        /// </summary>
        public String ActionParameter { get; }

        /// <summary>
        ///  Gets how many positions the button's status changed.
        /// </summary>
        public Int32 Diff { get; }

        /// <summary>
        ///  Initializes a new instance of the ExecuteGenericActionRequestEventArgs class.
        /// </summary>
        /// <param name="plugin"> Current plugin object. </param>
        /// <param name="actionName"> Action name value. </param>
        /// <param name="actionParameter"> Action parameter value. </param>
        /// <param name="diff"> How many positions the button's status changed. </param>
        public ExecuteGenericActionRequestEventArgs(Plugin plugin, String actionName, String actionParameter, int diff)
        {
            // Diff is a signed count, so it can carry either direction; Close in
            // PluginDynamicFolder passes 0.
            this.Plugin = plugin;
            this.ActionName = actionName;
            this.ActionParameter = actionParameter;
            this.Diff = diff;
        }
    }

    /// <summary>
    /// Flags tell which action kinds changed, so listeners can skip refreshing the other kind.
    /// </summary>
    public class PluginActionsChangedEventArgs : EventArgs
    {
        public String PluginName { get; }

        public Boolean CommandsModified { get; }

        public Boolean AdjustmentsModified { get; }

        public PluginActionsChangedEventArgs(String pluginName, Boolean commandsModified, Boolean adjustmentsModified)
        {
            this.PluginName = pluginName;
            this.CommandsModified = commandsModified;
            this.AdjustmentsModified = adjustmentsModified;
        }
    }

    /// <summary>
    /// AffectsAllParameters marks a change that applies to every parameter of ActionName, not to
    /// one.
    /// </summary>
    public class PluginActionStateChangedEventArgs : EventArgs
    {
        public String ActionName { get; }
        public Boolean AffectsAllParameters { get; }

        public PluginActionStateChangedEventArgs(String actionName, Boolean affectsAllParameters)
        {
            this.ActionName = actionName;
            this.AffectsAllParameters = affectsAllParameters;
        }
    }

    public class PluginDynamicPageActionsChangedEventArgs : EventArgs
    {
        public String PluginName { get; }

        public String PageName { get; }

        public PluginDynamicPageActionsChangedEventArgs(String pluginName, String pageName)
        {
            this.PluginName = pluginName;
            this.PageName = pageName;
        }
    }

    public class PluginDynamicFolderActionNamesChangedEventArgs : EventArgs
    {
        public String PluginName { get; }

        public String DynamicFolderName { get; }

        /// <summary>
        /// Plural name: DeviceControlType may carry more than one control kind.
        /// </summary>
        public DeviceControlType DeviceControlTypes { get; }

        public PluginDynamicFolderActionNamesChangedEventArgs(String pluginName, String dynamicFolderName, DeviceControlType deviceControlTypes)
        {
            this.PluginName = pluginName;
            this.DynamicFolderName = dynamicFolderName;
            this.DeviceControlTypes = deviceControlTypes;
        }
    }
}
