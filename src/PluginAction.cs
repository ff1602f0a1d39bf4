namespace Zalbevan
{
    using System;

    /// <summary>
    /// Adjustments are actions with IsCommand false; a reset is a separate command paired with its
    /// adjustment through the names set below.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("IsCommand '{IsCommand}' Name '{Name}' Group '{GroupName}' HasParameter '{HasParameter}' HasReset '{HasReset}'")]
    public class PluginAction : PluginActionBase<PluginAction>
    {
        public KeyboardShortcut KeyboardShortcut { get; private set; }

        public bool HasParameter { get; private set; }

        public bool HasReset { get; private set; }

        public bool IsWidget { get; protected set; } = false;

        public bool AutoRepeatOnLongPress { get; protected set; } = false;

        private readonly bool _isResetCommand;
        private readonly string _resetCommandName;
        private readonly string _adjustmentNameOfResetCommand;

        // internal constant used for Widget reset command action name prefix
        private const String ResetName = "Reset";

        public override String ToString()
            => (this.IsCommand ? "Command" : "Adjustment") + " '" + this.Name + "' " + String.Format("Group '{0}' HasParameter '{1}' HasReset '{2}'", this.GroupName, this.HasParameter, this.HasReset);

        public PluginAction(Boolean isCommand, String name, String displayName, String description, String groupName, Boolean hasParameter, Boolean hasReset, KeyboardShortcut keyboardShortcut, String superGroupName = null, DeviceType supportedDevices = DeviceType.All)
            : base(isCommand, name, displayName, description, groupName, superGroupName)
        {
            // A null name falls back to the runtime type's full name, so each subclass gets a
            // distinct default name.
            this.Name = name ?? this.GetType().FullName;
            this.HasParameter = hasParameter;
            // With this constructor HasReset is taken as given; the reset command name then comes
            // from the "Reset" prefix rule in GetResetActionName.
            this.HasReset = hasReset;
            this.KeyboardShortcut = keyboardShortcut;
            this.SetSupportedDevices(supportedDevices);
        }

        public PluginAction(Boolean isCommand, String name, String displayName, String description, String groupName, Boolean hasParameter, Boolean localize,
            DeviceType supportedDevices, ZalbevanOperatingSystem supportedOs, Boolean isResetCommand, String resetCommandName, String adjustmentNameOfResetCommand)
            : base(isCommand, name, displayName, description, groupName)
        {
            this.Name = name ?? this.GetType().FullName;
            this.HasParameter = hasParameter;
            this.SetLocalize(localize);
            this.SetSupportedDevices(supportedDevices);
            this.SetSupportedOs(supportedOs);
            this._isResetCommand = isResetCommand;
            this._resetCommandName = resetCommandName;
            // Here HasReset is derived instead: a non-empty explicit reset command name is the
            // only thing that turns it on.
            this.HasReset = !String.IsNullOrEmpty(this._resetCommandName);
            this._adjustmentNameOfResetCommand = adjustmentNameOfResetCommand;
        }

        public PluginAction(Boolean isCommand, String name, String displayName, String description, String groupName, Boolean hasParameter, Boolean localize,
            DeviceType supportedDevices, ZalbevanOperatingSystem supportedOs, Boolean isResetCommand, String resetCommandName, String adjustmentNameOfResetCommand, KeyboardShortcut keyboardShortcut, String superGroupName)
          : this(isCommand, name, displayName, description, groupName, hasParameter, localize, supportedDevices, supportedOs, isResetCommand, resetCommandName, adjustmentNameOfResetCommand)
        {
            // Runs after the chained constructor, so the shortcut and super group are set on top
            // of the reset fields already filled in.
            this.KeyboardShortcut = keyboardShortcut;
            this.SuperGroupName = superGroupName;
        }

        /// <summary>
        /// Get name of this action, for Reset command or Adjustment change this action to "Reset" command name.
        /// </summary>
        public String GetFixedDisplayName(String displayName)
            => this.IsResetAction() ? GetResetDisplayName(displayName) : displayName;

        /// <summary>
        /// Builds the paired reset command: a command flagged as reset, with no reset of its own,
        /// that points back at this action's name. For a command or an action without reset, the
        /// name passed in is null.
        /// </summary>
        public PluginAction CreateResetAction()
            => new PluginAction(true, this.GetResetActionName(), GetResetDisplayName(), this.Description, this.GroupName, this.HasParameter, this.Localize, this.SupportedDevices, this.SupportedOs, true, null, this.Name, null, this.SuperGroupName);

        /// <summary>
        /// For backward compatibility (the EmulationCenterPlugin) use this for create 'Reset' command in PluginDynamicAdjustment.
        /// </summary>
        public PluginAction CreateResetAction(String resetCommandName, String resetCommandDisplayName, KeyboardShortcut resetComamndShortcut)
            => new PluginAction(true, resetCommandName, resetCommandDisplayName, this.Description, this.GroupName, this.HasParameter, this.Localize, this.SupportedDevices, this.SupportedOs, true, null, this.Name, resetComamndShortcut, this.SuperGroupName);

        /// <summary>
        /// Get name of Reset command for Adjustments.
        /// </summary>
        public String GetResetActionName()
            => this.IsCommand || !this.HasReset ? null : (this._resetCommandName ?? GetResetActionName(this.Name));

        /// <summary>
        /// Creates the name of a Reset command from an adjustment name.
        /// </summary>
        /// <param name="actionName">The name of the adjustment to resolve the Reset command name from.</param>
        /// <returns>The resolved name of the adjustment.</returns>
        public static String GetResetActionName(String actionName) => ResetName + actionName;

        /// <summary>
        /// With no ResetDisplayName, "Volume" becomes CommonStrings.ResetPrefix + "Volume".
        /// </summary>
        public String GetResetDisplayName()
            => GetResetDisplayName(this.DisplayName);

        /// <summary>
        /// Get displayName for Reset command for Adjustments.
        /// </summary>
        public String GetResetDisplayName(String displayName)
        {
            // remove Reset prefix and "Reset " in cycle (old plugins bug)
            while (displayName.StartsWithNoCase(CommonStrings.ResetPrefix))
            {
                // The fixed 6 must match the length of CommonStrings.ResetPrefix, or stripping
                // cuts the wrong number of characters. The loop strips repeated prefixes, so a
                // name prefixed twice still gets the prefix only once.
                displayName = displayName?.Substring(6);
            }
            // A non-empty ResetDisplayName replaces the computed name entirely, stripped or not.
            return String.IsNullOrEmpty(this?.ResetDisplayName) ? (CommonStrings.ResetPrefix + displayName) : this.ResetDisplayName;
        }

        /// <summary>
        /// Is this action a Reset command for Widget adjustment?
        /// </summary>
        public Boolean IsResetAction()
            => this._isResetCommand || IsResetAction(this.Name);

        /// <summary>
        /// Determines the is an action name is a 'Reset' action.
        /// </summary>
        /// <param name="actionName">The action name to test.</param>
        /// <returns>Returns true if the action name is for a 'Reset action.</returns>
        public static Boolean IsResetAction(String actionName) => actionName.StartsWithNoCase(ResetName);

        /// <summary>
        /// Removes 'Reset' from the action name is the action name is a 'Reset' action.
        /// </summary>
        /// <param name="actionName">The action name to test.</param>
        /// <returns>The action name will have 'Reset' removed if it is a 'Reset' action, otherwise it will be unmodified.</returns>
        public static String RemoveResetPrefix(String actionName) => IsResetAction(actionName) ? actionName?.Substring(ResetName.Length) : actionName;

        /// <summary>
        /// Get name of Adjustment for Reset command for Widgets.
        /// </summary>
        public String GetAdjustmentNameOfResetCommand()
            => !this.IsResetAction() ? null : (this._adjustmentNameOfResetCommand ?? this.Name.Substring(ResetName.Length));

        /// <summary>
        /// Profile action type that makes HasActionEditor true; compared ignoring case.
        /// </summary>
        public static readonly String ActionEditorProfileActionType = "actionEditor";

        /// <summary>
        /// Returns true if this action can be invoked from the profile, with an argument consisting of the selected profile button number.
        /// </summary>
        public bool IsProfileAction => !String.IsNullOrEmpty(this.ProfileActionType);

        public bool HasActionEditor => this.ProfileActionType.EqualsNoCase(ActionEditorProfileActionType);

        public string ProfileActionType { get; private set; } = null;

        /// <summary>
        /// The type can be set only once; a second call on a profile action throws. Passing null or
        /// empty leaves the action a non-profile action, so it can still be set later.
        /// </summary>
        public PluginAction MakeProfileAction(string profileActionType)
        {
            if (this.IsProfileAction)
            {
                throw new InvalidOperationException("Cannot set profile action type more than once");
            }

            this.ProfileActionType = profileActionType;

            // Profile actions receive the profile button number as their argument, so the action's
            // own parameter is turned off.
            if (this.IsProfileAction)
            {
                this.HasParameter = false;
            }

            // Returns this so the call can be chained after construction, as SetWidget and
            // SetAutoRepeatOnLongPress also do.
            return this;
        }

        /// <summary>
        /// Makes this command a widget.
        /// </summary>
        /// <param name="isWidget">True if this is a widget (display a content), false otherwise (displays an image)</param>
        /// <returns>Returns this object.</returns>
        public PluginAction SetWidget(bool isWidget)
        {
            this.IsWidget = isWidget;
            return this;
        }

        /// <summary>
        /// Makes this command a repeater on hold.
        /// </summary>
        /// <param name="autoRepeatOnLongPress">True if automatic repeat on longpress of the button is enabled</param>
        /// <returns>Returns this object.</returns>
        public PluginAction SetAutoRepeatOnLongPress(bool autoRepeatOnLongPress)
        {
            this.AutoRepeatOnLongPress = autoRepeatOnLongPress;
            return this;
        }
    }
}
