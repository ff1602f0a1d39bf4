namespace Zalbevan
{
    using System;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// Base class for plugin folders; the host attaches plugin and callbacks through the private
    /// Init before the signalling methods can be used.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("DynamicFolder '{Name}' '{DisplayName}' '{GroupName}'")]
    public abstract class PluginDynamicFolder
    {
        /// <summary>
        /// Dynamic folder name prefix.
        /// </summary>
        public const String DynamicFolderNamePrefix = "DynamicFolder#";

        /// <summary>
        /// Dynamic folder command name prefix.
        /// </summary>
        public const String DynamicFolderCommandNamePrefix = "DynamicFolderCommand#";

        /// <summary>
        /// Dynamic folder adjustment name prefix.
        /// </summary>
        public const String DynamicFolderAdjustmentNamePrefix = "DynamicFolderAdjustment#";

        /// <summary>
        /// Gets the log.
        /// </summary>
        protected PluginLogFile Log => this.Plugin?.Log;

        /// <summary>
        /// Returns a string that represents this instance.
        /// </summary>
        /// <returns>String value.</returns>
        public override String ToString() => "DynamicFolder '" + this.Name + "' '" + this.DisplayName + "' '" + this.GroupName + "'";

        /// <summary>
        /// Gets the plugin instance.
        /// </summary>
        public Plugin Plugin { get; private set; }

        /// <summary>
        /// Gets the Dynamic Folder name.
        /// </summary>
        public String Name { get; }

        /// <summary>
        /// Gets the Dynamic Folder command name.
        /// </summary>
        public String CommandName { get; protected set; }

        /// <summary>
        /// Gets the Dynamic Folder adjustment name.
        /// </summary>
        public String AdjustmentName { get; protected set; }

        /// <summary>
        /// Gets or sets the Dynamic Folder display name.
        /// </summary>
        public String DisplayName { get; protected set; } = "";

        /// <summary>
        /// Gets or sets the Dynamic Folder description.
        /// </summary>
        public String Description { get; protected set; } = "";

        /// <summary>
        /// Gets or sets the Dynamic Folder group name.
        /// </summary>
        public String GroupName { get; protected set; } = "";

        /// <summary>
        /// Gets or sets the Dynamic Folder supported operation system.
        /// </summary>
        public ZalbevanOperatingSystem SupportedOs { get; protected set; } = ZalbevanOperatingSystem.All;

        /// <summary>
        /// Gets or sets the Dynamic Folder navigation level.
        /// </summary>
        [Obsolete("Please override GetNavigationArea method instead")]
        public PluginDynamicFolderNavigation Navigation { get; protected set; } = PluginDynamicFolderNavigation.ButtonArea;

        /// <summary>
        /// Gets or sets the Dynamic Folder supported devices.
        /// </summary>
        public DeviceType SupportedDevices { get; protected set; } = DeviceType.ZalbevanCtFamily;

        /// <summary>
        /// Gets or sets the device(s), where Dynamic Folder is unsupported
        /// and will never be activated.
        /// </summary>
        public DeviceType UnsupportedDevices { get; protected set; } = DeviceType.None;

        /// <summary>
        /// Gets the Dynamic-Back navigation action name.
        /// </summary>
        public static String NavigateUpActionName { get; }

        /// <summary>
        /// Gets the Dynamic-NavigateLeft action name.
        /// </summary>
        public static String NavigateLeftActionName { get; }

        /// <summary>
        /// Gets the Dynamic-NavigateRight action name.
        /// </summary>
        public static String NavigateRightActionName { get; }

        /// <summary>
        /// Initializes instance of the PluginDynamicFolder class.
        /// </summary>
        public PluginDynamicFolder()
        {
            // Names are built from the concrete runtime type, so two folder classes never share a
            // name, and renaming or moving a class changes the names that assignments refer to.
            var dfname = this.GetType().FullName;
            this.Name = DynamicFolderNamePrefix + dfname;
            this.CommandName = DynamicFolderCommandNamePrefix + dfname;
            this.AdjustmentName = DynamicFolderAdjustmentNamePrefix + dfname;
        }

        /// <summary>
        /// The navigation action names are built once per process and are shared by all folders.
        /// </summary>
        static PluginDynamicFolder()
        {
            NavigateUpActionName = ActionString.ToString("@DynamicFolderGoUp", null);
            NavigateLeftActionName = ActionString.ToString("@PreviousTouchPage", null);
            NavigateRightActionName = ActionString.ToString("@NextTouchPage", null);
        }

        /// <summary>
        /// This method is called when the Dynamic Folder is loaded once. It
        /// allows the Dynamic Folder to load resources and prepare for use.
        /// </summary>
        public virtual Boolean Load()
            => true;

        /// <summary>
        /// This method is called when the Dynamic Folder is unloaded when
        /// the Plugin is unloaded. It allows the Dynamic Folder to de-allocate resources.
        /// </summary>
        public virtual Boolean Unload()
            => true;

        /// <summary>
        /// This method is called when the Dynamic Folder is activated, i.e. when it becomes visible.
        /// </summary>
        /// <returns>True to request folder redraw, false otherwise.</returns>
        public virtual Boolean Activate()
            => true;

        /// <summary>
        /// This method is called when the Dynamic Folder is deactivated, i.e. when it becomes invisible.
        /// </summary>
        /// <returns>True to request folder redraw, false otherwise.</returns>
        public virtual Boolean Deactivate()
            => true;

        /// <summary>
        /// Null means no subset was set through SetSupportedModes.
        /// </summary>
        private String[] _supportedModes;

        /// <summary>
        /// Gets the list of modes in which the folder is visible.
        /// </summary>
        public IEnumerable<String> SupportedModes => this._supportedModes;

        /// <summary>
        /// Call this method to indicate that a subset of modes is supported by this folder.
        /// </summary>
        protected void SetSupportedModes(IEnumerable<String> supportedModes)
            => this._supportedModes = supportedModes != null ? supportedModes.ToArray() : null;

        /// <summary>
        /// Returns the display name for the button.
        /// </summary>
        /// <param name="imageSize"> Required button image size. </param>
        /// <returns>Button display name.</returns>
        public virtual String GetButtonDisplayName(PluginImageSize imageSize)
            => this.DisplayName;

        /// <summary>
        /// Returns the image for the button.
        /// </summary>
        /// <returns>Button PluginLibraryImage.</returns>
        public virtual LibraryImage GetButtonLibraryImage()
            => null;

        /// <summary>
        /// Returns the image for the button.
        /// </summary>
        /// <param name="imageSize"> Required button image size. </param>
        /// <returns>Button BitmapImage.</returns>
        public virtual BitmapImage GetButtonImage(PluginImageSize imageSize)
            => null;

        /// <summary>
        ///  Returns the Folder's navigation element.
        /// </summary>
        public virtual PluginDynamicFolderNavigation GetNavigationArea(DeviceType deviceType)
            => PluginDynamicFolderNavigation.None;

        /// <summary>
        /// Returns Button press synchronized command names.
        /// </summary>
        [Obsolete("Please use overload with DeviceType parameter")]
        public virtual IEnumerable<String> GetButtonPressActionNames()
            => null;

        /// <summary>
        /// Returns Button press synchronized command names.
        /// </summary>
        public virtual IEnumerable<String> GetButtonPressActionNames(DeviceType deviceType)
            => null;

        /// <summary>
        /// Returns Encoder rotate synchronized adjustment names.
        /// </summary>
        [Obsolete("Please use overload with DeviceType parameter")]
        public virtual IEnumerable<String> GetEncoderRotateActionNames()
            => null;

        /// <summary>
        /// Returns Encoder rotate synchronized adjustment names.
        /// </summary>
        public virtual IEnumerable<String> GetEncoderRotateActionNames(DeviceType deviceType)
            => null;

        /// <summary>
        /// Returns Encoder press synchronized command names.
        /// </summary>
        [Obsolete("Please use overload with DeviceType parameter")]
        public virtual IEnumerable<String> GetEncoderPressActionNames()
            => null;

        /// <summary>
        /// Returns Encoder press synchronized command names.
        /// </summary>
        public virtual IEnumerable<String> GetEncoderPressActionNames(DeviceType deviceType)
            => null;

        /// <summary>
        /// Returns Wheel tool synchronized command names.
        /// </summary>
        [Obsolete("Please use overload with DeviceType parameter")]
        public virtual IEnumerable<String> GetWheelToolNames()
            => null;

        /// <summary>
        /// Returns Wheel tool synchronized command names.
        /// </summary>
        public virtual IEnumerable<String> GetWheelToolNames(DeviceType deviceType)
            => null;

        /// <summary>
        /// Returns command display name.
        /// </summary>
        public virtual String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize)
            => actionParameter;

        /// <summary>
        /// Returns command image in plugin library.
        /// </summary>
        public virtual LibraryImage GetCommandLibraryImage(String actionParameter)
            => null;

        /// <summary>
        /// Returns command image with required size.
        /// </summary>
        public virtual BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
            => null;

        /// <summary>
        /// Returns adjustment display name.
        /// </summary>
        public virtual String GetAdjustmentDisplayName(String actionParameter, PluginImageSize imageSize)
            => actionParameter;

        /// <summary>
        /// Returns adjustment image in plugin library.
        /// </summary>
        public virtual LibraryImage GetAdjustmentLibraryImage(String actionParameter)
            => null;

        /// <summary>
        /// Returns adjustment image.
        /// </summary>
        public virtual BitmapImage GetAdjustmentImage(String actionParameter, PluginImageSize imageSize)
            => null;

        /// <summary>
        /// Returns adjustment value for the current dynamic folder name and parameter value.
        /// Returns null by default, meaning default value.
        /// </summary>
        public virtual String GetAdjustmentValue(String actionParameter)
            => null;

        /// <summary>
        /// Execute command.
        /// </summary>
        public virtual void RunCommand(String actionParameter)
        {
        }

        /// <summary>
        /// Apply adjustment.
        /// Adjustment value is calculated by calling adjustment.GetAdjustmentValue plus diff.
        /// </summary>
        /// <param name="actionParameter"> Adjustment parameter. </param>
        /// <param name="diff"> Number of encoder clicks. </param>
        public virtual void ApplyAdjustment(String actionParameter, int diff)
        {
        }

        /// <summary>
        /// Returns whether the button press event was handled.
        /// The button press event is handled if not propagated to the plugin (OnDeviceDeviceEvent).
        /// Button events are processed only if the function returns true.
        /// </summary>
        [Obsolete("Use ProcessButtonEvent2() method instead")]
        public virtual Boolean ProcessButtonEvent(String actionParameter, DeviceButtonEvent buttonEvent)
            => false;

        /// <summary>
        /// Returns whether the button press event was handled.
        /// The button press event is handled if not propagated to the plugin (OnDeviceDeviceEvent).
        /// Button events are processed only if the function returns true.
        /// </summary>
        public virtual Boolean ProcessButtonEvent2(String actionParameter, DeviceButtonEvent2 buttonEvent)
            => false;

        /// <summary>
        /// Returns whether the encoder press event was handled.
        /// The encoder press event is handled if not propagated to the plugin (OnDeviceEncoderEvent).
        /// Encoder events are processed only if the function returns true.
        /// </summary>
        public virtual Boolean ProcessEncoderEvent(String actionParameter, DeviceEncoderEvent encoderEvent)
            => false;

        /// <summary>
        /// Returns whether the Screen's touch event was handled.
        /// The touch event is handled if not propagated to the plugin (OnDeviceTouchEvent).
        /// Touch events are processed only if the function returns true.
        /// </summary>
        public virtual Boolean ProcessTouchEvent(String actionParameter, DeviceTouchEvent touchEvent)
            => false;

        /// <summary>
        /// These stay null until Init runs. The two ActionNamesChanged signals tolerate null; the
        /// other signals throw NullReferenceException before Init.
        /// </summary>
        private Action<String, String, DeviceControlType> _actionActionNamesChanged;
        private Action<String, String, String> _actionImageChanged;
        private Action<String, String, String> _actionAdjustmentValueChanged;
        private Action<String, String, Int32> _executeGenericAction;

        /// <summary>
        /// Signal main app that button assignments should be refreshed.
        /// </summary>
        protected void ButtonActionNamesChanged()
            => this._actionActionNamesChanged?.Invoke(this.Plugin.Name, this.Name, DeviceControlType.Button);

        /// <summary>
        /// Signal main app that encoder assignments should be refreshed.
        /// </summary>
        protected void EncoderActionNamesChanged()
            => this._actionActionNamesChanged?.Invoke(this.Plugin.Name, this.Name, DeviceControlType.Encoder);

        /// <summary>
        /// Signal main app that command's image should be refreshed.
        /// </summary>
        protected void CommandImageChanged(String actionParameter)
            => this._actionImageChanged.Invoke(this.Plugin.Name, this.CommandName, actionParameter);

        /// <summary>
        /// Signal main app that adjustment's image should be refreshed.
        /// </summary>
        protected void AdjustmentImageChanged(String actionParameter)
            => this._actionImageChanged.Invoke(this.Plugin.Name, this.AdjustmentName, actionParameter);

        /// <summary>
        /// Signal main app that adjustment value should be refreshed.
        /// </summary>
        protected void AdjustmentValueChanged(String actionParameter)
            => this._actionAdjustmentValueChanged.Invoke(this.Plugin.Name, this.AdjustmentName, actionParameter);

        /// <summary>
        /// Execute action with plus or minus 1..n diff.
        /// </summary>
        protected void ExecuteGenericAction(String actionName, String actionParameter, int diff)
            => this._executeGenericAction.Invoke(actionName, actionParameter, diff);

        /// <summary>
        /// Close dynamic folder.
        /// </summary>
        protected void Close()
            => this.ExecuteGenericAction("@DynamicFolderGoUp", null, 0);

        /// <summary>
        /// Create command prefixed name from actionParameter.
        /// </summary>
        protected String CreateCommandName(String actionParameter) => String.IsNullOrEmpty(actionParameter) ? null : ActionString.ToString(this.Plugin.Name, this.CommandName, actionParameter);

        /// <summary>
        /// Create adjustment prefixed name from actionParameter.
        /// </summary>
        protected String CreateAdjustmentName(String actionParameter) => String.IsNullOrEmpty(actionParameter) ? null : ActionString.ToString(this.Plugin.Name, this.AdjustmentName, actionParameter);


        /// <summary>
        /// Null plugin or callbacks throw ArgumentNullException. The plugin is assigned before any
        /// callback is checked, so a failed call can leave Plugin set with the callbacks still
        /// empty.
        /// </summary>
        private void Init(Plugin plugin, Action<String, String, DeviceControlType> actionActionNamesChanged, Action<String, String, String> actionImageChanged, Action<String, String, String> actionAdjustmentValueChanged, Action<String, String, Int32> executeGenericAction)
        {
            this.Plugin = plugin ?? throw new ArgumentNullException(nameof(plugin));

            // The default group name is localized through the plugin, so it must come after the
            // plugin is assigned.
            if (String.IsNullOrEmpty(this.GroupName))
            {
                this.GroupName = this.Plugin.Localization.GetString("Control Center");
            }
            this._actionActionNamesChanged = actionActionNamesChanged ?? throw new ArgumentNullException(nameof(actionActionNamesChanged));
            this._actionImageChanged = actionImageChanged ?? throw new ArgumentNullException(nameof(actionImageChanged));
            this._actionAdjustmentValueChanged = actionAdjustmentValueChanged ?? throw new ArgumentNullException(nameof(actionAdjustmentValueChanged));
            this._executeGenericAction = executeGenericAction ?? throw new ArgumentNullException(nameof(executeGenericAction));
        }
    }
}
