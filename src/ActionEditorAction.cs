namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    #region ActionEditorAction class

    /// <summary>
    /// Extend this class to provide a custom action that Zalbevan software can use.
    /// Each <see cref="ActionEditorAction"/> instance has its own supported operating systems (Windows, macOS or both, defined in the <see cref="PluginAction.SupportedOs"/> parameter)
    /// that is compared to the operating system the plugin is running on.
    /// If the operating system is not included in the provided supported operating systems, the action isn't available.
    /// Likewise, <see cref="ActionEditorAction"/> instance has its own supported devices (Zalbevan CT, Zalbevan CT Mono or both, defined in the <see cref="PluginAction.SupportedDevices"/> parameter)
    /// that is compared to the device type the plugin is running on.
    /// If the device type is not included in the provided supported device types, the action isn't available.
    /// </summary>
    public abstract class ActionEditorAction : PluginAction
    {
        /// <summary>
        /// Set only between Initialize and Terminate. ActionImageChanged and AdjustmentValueChanged
        /// dereference it, so calling them outside that window throws NullReferenceException.
        /// </summary>
        private IActionEditorActionEvents _actionEditorActionEvents;

        /// <summary>
        /// The plugin that contains this action.
        /// </summary>
        public Plugin Plugin { get; private set; }

        /// <summary>
        /// A set of controls that define the action behavior.
        /// </summary>
        public ActionEditor ActionEditor { get; } = new ActionEditor();

        /// <inheritdoc cref="ActionEditorAction"/>
        /// <param name="isCommand">
        /// Can be <see langword="True"/> (a command action) or <see langword="False"/> (a adjustment action).
        /// Use <see cref="ActionEditorCommand"/> or <see cref="ActionEditorAdjustment"/> to set this parameter instead.
        /// </param>
        /// <param name="hasReset">True if the reset action is available.</param>
        /// <param name="supportedDevices">Specifies the <see cref="PluginAction"/>'s supported device types</param>
        public ActionEditorAction(Boolean isCommand, Boolean hasReset, DeviceType supportedDevices)
            : base(isCommand, null, null, null, null, false, hasReset, null, null, supportedDevices)
        {
            // Every action built through this base is marked with ActionEditorProfileActionType.
            // Name and display name are passed as null here, so they have to come from elsewhere
            // before the action is used by name.
            this.MakeProfileAction(ActionEditorProfileActionType);
        }

        /// <summary>
        /// Initializes <see cref="ActionEditorAction"/> object. 
        /// </summary>
        /// <param name="plugin">Parent <see cref="Plugin"/> object</param>
        /// <param name="actionEditorActionEvents">The interface that is used to send action events</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="plugin"/> parameter is null or <paramref name="actionEditorActionEvents"/> parameter is null
        /// </exception>
        internal void Initialize(Plugin plugin, IActionEditorActionEvents actionEditorActionEvents)
        {
            // The plugin is assigned before the events argument is checked, so a null events
            // argument throws with Plugin already set.
            this.Plugin = plugin ?? throw new ArgumentNullException(nameof(plugin));
            _actionEditorActionEvents = actionEditorActionEvents ?? throw new ArgumentNullException(nameof(actionEditorActionEvents));
            // The editor is bound to an action string made from the plugin name and this action's
            // name with an empty parameter. The action's Name must therefore be final before
            // Initialize.
            this.ActionEditor.Initialize(new ActionString(plugin.Name, this.Name, "").ToString(), actionEditorActionEvents);
        }

        /// <summary>
        /// Terminates ActionEditorAction object.
        /// </summary>
        internal void Terminate()
        {
            // The editor is terminated before the references are cleared, while Plugin and the
            // events interface are still set.
            this.ActionEditor.Terminate();
            this.Plugin = null;
            _actionEditorActionEvents = null;
        }

        /// <summary>
        /// Called when the <see cref="ActionEditorAction"/> is being loaded.
        /// </summary>
        /// <returns>
        /// True, if the <see cref="ActionEditorAction"/> is loaded, false otherwise (if false then the class will be unloaded).
        /// </returns>
        protected virtual Boolean OnLoad() => true;

        /// <summary>
        /// Called when the <see cref="ActionEditorAction"/> is being unloaded.
        /// </summary>
        /// <returns>True, if the <see cref="ActionEditorAction"/> resources were released successfully, false otherwise.</returns>
        protected virtual Boolean OnUnload() => true;

        /// <summary>
        /// Called for each command action when the <see cref="ActionEditor"/> is being launched, after the plugin has been loaded.
        /// The image will be displayed in the center of the console-editor button that invokes this action.
        /// </summary>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <returns>
        /// A <see cref="String"/> that will be displayed below the action's image.
        /// <see langword="null"/> means the default action name is displayed.
        /// </returns>
        protected virtual String GetCommandDisplayName(ActionEditorActionParameters actionParameters) => null;

        /// <summary>
        /// Called for each command action when the <see cref="ActionEditor"/> is being launched, after the plugin has been loaded.
        /// The image will be displayed in the center of the action's button that invokes this action.
        /// </summary>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <param name="imageWidth">Image width</param>
        /// <param name="imageHeight">Image height</param>
        /// <returns>A <see cref="BitmapImage"/> of the specified size.</returns>
        protected virtual BitmapImage GetCommandImage(ActionEditorActionParameters actionParameters, Int32 imageWidth, Int32 imageHeight) => null;

        /// <summary>
        /// Called for each command action when the <see cref="ActionEditor" /> is being launched, after the plugin has been loaded.
        /// The command's visuals (name and image) will be updated.
        /// </summary>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <returns>A <see cref="Boolean" /> value (<see langword="true"/> on success).</returns>
        protected virtual Boolean RunCommand(ActionEditorActionParameters actionParameters) => false;

        /// <summary>
        /// The collection calls this only when ProcessButtonEvent2 returns false, passing a
        /// DeviceButtonEvent converted from the DeviceButtonEvent2. Overriding both means this one
        /// runs only for events the new method declines.
        /// </summary>
        [Obsolete("Use ProcessButtonEvent2 method instead")]
        protected virtual Boolean ProcessButtonEvent(ActionEditorActionParameters actionParameters, DeviceButtonEvent buttonEvent) => false;

        /// <summary>
        /// Processes a <see cref="DeviceButtonEvent" /> action event
        /// </summary>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <param name="buttonEvent">An event object to process</param>
        /// <returns><see langword="True"/> if processed, <see langword="False"/> otherwise</returns>
        protected virtual Boolean ProcessButtonEvent2(ActionEditorActionParameters actionParameters, DeviceButtonEvent2 buttonEvent) => false;

        /// <summary>
        /// Processes a <see cref="DeviceTouchEvent" /> action event
        /// </summary>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <param name="touchEvent">An event object to process</param>
        /// <returns><see langword="True"/> if processed, <see langword="False"/> otherwise</returns>
        protected virtual Boolean ProcessTouchEvent(ActionEditorActionParameters actionParameters, DeviceTouchEvent touchEvent) => false;

        /// <summary>
        /// Notifies the user that the image of an <see cref="ActionEditorAction" /> should be retrieved again.
        /// </summary>
        protected void ActionImageChanged() => _actionEditorActionEvents.ActionImageChanged(this.Name);

        /// <summary>
        /// Notifies the user that the value of an adjustment should be updated in the UI.
        /// </summary>
        protected void AdjustmentValueChanged() => _actionEditorActionEvents.AdjustmentValueChanged(this.Name);
    }

    #endregion

    #region ActionEditorAdjustmentCollection class

    /// <summary>
    /// Represents a collection of <see cref="ActionEditorAdjustment"/> action objects.
    /// </summary>
    public class ActionEditorAdjustmentCollection : ActionEditorActionCollection<ActionEditorAdjustment>
    {
        /// <summary>
        /// Tries to get the action's adjustment display name.
        /// </summary>
        /// <param name="actionName">The name of an existing action in the collection</param>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <param name="displayName">The display name of an action's adjustment; <c>null</c> otherwise</param>
        /// <returns><c>true</c> if the display name could be retrieved; otherwise, <c>false</c></returns>
        public Boolean TryGetAdjustmentDisplayName(String actionName, ActionEditorActionParameters actionParameters, out String displayName)
        {
            displayName = null;
            // The adjustment method is invoked by name on the action instance. Renaming it or
            // changing its parameter list stops it being found, and no compile error shows this.
            // Unlike TryGetCommandDisplayName, a null display name is not treated as failure here.
            return this.TryGetAction(actionName, out var action) && action.TryInvokeMethod("GetAdjustmentDisplayName", out displayName, new[] { actionParameters });
        }

        /// <summary>
        /// Tries to get the action's adjustment image.
        /// </summary>
        /// <param name="actionName">The name of an existing action in the collection</param>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <param name="imageSize">An image size for the requested image</param>
        /// <param name="image">Adjustment image, or <c>null</c> otherwise</param>
        /// <returns><c>true</c> if the image could be retrieved; otherwise, <c>false</c></returns>
        public Boolean TryGetAdjustmentImage(String actionName, ActionEditorActionParameters actionParameters, PluginImageSize imageSize, out BitmapImage image)
        {
            // Width60 gives 50 by 50 pixels; any other size gives 80 by 80.
            this.GetImageWidthAndHeight(imageSize, out var imageWidth, out var imageHeight);

            image = null;
            // The arguments must match GetAdjustmentImage's parameters in order: parameters,
            // width, height. No null check is made on the returned image here, unlike
            // TryGetCommandImage.
            return this.TryGetAction(actionName, out var action) && action.TryInvokeMethod("GetAdjustmentImage", out image, new object[] { actionParameters, imageWidth, imageHeight });
        }

        /// <summary>
        /// Applies an action's adjustment.
        /// </summary>
        /// <param name="actionName">The name of an existing action in the collection</param>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <param name="diff">Difference to apply.</param>
        /// <returns><c>true</c> if the action's adjustment was applied, otherwise <c>false</c></returns>
        public Boolean TryApplyAdjustment(String actionName, ActionEditorActionParameters actionParameters, Int32 diff) =>
            this.TryGetAction(actionName, out var action) && action.TryInvokeBooleanMethod("ApplyAdjustment", actionParameters, diff);
    }

    #endregion

    #region ActionEditorAdjustment class

    /// <summary>
    /// Represents an action that can be adjusted. When the user selects this action during the <see cref="ActionEditor"/> profiling,
    /// it can be assigned to an Zalbevan encoder. When the user rotates an encoder,
    /// the <see cref="ApplyAdjustment"/> method is called.
    /// </summary>
    public abstract class ActionEditorAdjustment : ActionEditorAction
    {
        /// <inheritdoc cref="ActionEditorAction"/>
        /// <param name="hasReset">True if the reset action is available</param>
        /// <param name="supportedDevices">Specifies the <see cref="PluginAction"/>'s supported device types</param>
        public ActionEditorAdjustment(Boolean hasReset, DeviceType supportedDevices = DeviceType.All) : base(false, hasReset, supportedDevices)
        {
        }

        /// <summary>
        /// Called when the adjustment display name is being changed, for example as a result of an action parameter change.
        /// The adjustment name is also a value that should correspond to that in the <see cref="PluginConfiguration"/>.
        /// If the display name has changed, <see cref="PluginAction.Plugin"/>.<see cref="Plugin.AdjustmentValueChanged"/> +
        /// <see cref="PluginAction.Name"/> then <see cref="PluginAction.Plugin"/>.<see cref="Plugin.GetAdjustmentDisplayName"/> is called.
        /// </summary>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <returns>A <see cref="String"/> that will be displayed on the console.</returns>
        protected virtual String GetAdjustmentDisplayName(ActionEditorActionParameters actionParameters) => this.DisplayName;

        /// <summary>
        /// Called when the action's image is being changed, for example as a result of the <see cref="ActionParameter.HasValue"/> property value changed.
        /// The action name is also a value that should correspond to that in the <see cref="PluginConfiguration"/>.
        /// If the image has changed, <see cref="PluginAction.Plugin"/>.<see cref="Plugin.ActionImageChanged"/> +
        /// <see cref="PluginAction.Name"/> then <see cref="PluginAction.Plugin"/>.<see cref="Plugin.GetCommandImage"/> is called.
        /// </summary>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <param name="imageWidth">Image width</param>
        /// <param name="imageHeight">Image height</param>
        /// <returns>A <see cref="BitmapImage"/> of the specified size.</returns>
        protected virtual BitmapImage GetAdjustmentImage(ActionEditorActionParameters actionParameters, Int32 imageWidth, Int32 imageHeight) => null;

        /// <summary>
        /// Applies the amount of adjustment to the action parameters and
        /// <see cref="AdjustmentValueChanged"/>/<see cref="ActionImageChanged"/> must be called to the
        /// new values if they have changed.
        /// </summary>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <param name="diff">Difference in encoder clicks.</param>
        /// <returns><c>True</c> if the action was applied successfully, otherwise <c>false</c></returns>
        protected virtual Boolean ApplyAdjustment(ActionEditorActionParameters actionParameters, Int32 diff) => false;

        /// <summary>
        /// Processes a <see cref="DeviceEncoderEvent" /> action event
        /// </summary>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <param name="encoderEvent">An event object to process</param>
        /// <returns><see langword="True"/> if processed, <see langword="False"/> otherwise</returns>
        protected virtual Boolean ProcessEncoderEvent(ActionEditorActionParameters actionParameters, DeviceEncoderEvent encoderEvent) => false;

        /// <summary>
        /// Display name to use when the reset option gets added to the Groups on the <see cref="ActionEditor" />.
        /// Only valid for adjustments.
        /// </summary>
        public String ResetCommandDisplayName { get; set; }
    }

    #endregion

    #region ActionEditorCommandCollection class

    /// <summary>
    /// Represents a collection of <see cref="ActionEditorCommand"/> action objects.
    /// </summary>
    public class ActionEditorCommandCollection : ActionEditorActionCollection<ActionEditorCommand>
    {
    }

    #endregion

    #region ActionEditorActionCollection class

    /// <summary>
    /// Represents a collection of of <see cref="ActionEditorAction"/> objects.
    /// </summary>
    /// <typeparam name="T">Type of action in collection</typeparam>
    public abstract class ActionEditorActionCollection<T> where T : ActionEditorAction
    {
        /// <summary>
        /// Actions are keyed by their Name at the moment they are added. Renaming an action
        /// afterwards does not move its entry.
        /// </summary>
        private readonly DictionaryNoCase<T> _actions = new DictionaryNoCase<T>();

        /// <summary>
        /// Remove all actions from the collection.
        /// </summary>
        public void Clear() => _actions.Clear();

        /// <summary>
        /// Add an action to the collection.
        /// </summary>
        /// <param name="action"><see cref="ActionEditorAction"/> object</param>
        public virtual void AddAction(T action)
        {
            // Checked before Name is read on the next line.
            action.CheckNullArgument(nameof(action));
            // Assigned by key rather than added, so a second action with the same name replaces
            // the first instead of throwing.
            _actions[action.Name] = action;
        }

        /// <summary>
        /// Get an <see cref="IEnumerable{T}"/> enumerator that iterates throughout actions.
        /// </summary>
        /// <returns>An enumerator of type <see cref="IEnumerable{T}"/></returns>
        public IEnumerable<T> GetActions() => _actions.Values;

        /// <summary>
        /// Tries to get the action for the parameters specified from the existing actions collection.
        /// </summary>
        /// <param name="actionName">The name of an existing action in the collection</param>
        /// <param name="action"><see cref="ActionEditorAction"/> object; null otherwise.</param>
        /// <returns><c>true</c> if action was found; otherwise, <c>false</c></returns>
        public Boolean TryGetAction(String actionName, out T action) => _actions.TryGetValue(actionName, out action);

        /// <summary>
        /// Tries to get an action's commmand display name.
        /// </summary>
        /// <param name="actionName">The name of an existing command action in the collection</param>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <param name="displayName">Command display name, or <c>null</c> otherwise</param>
        /// <returns><c>True</c> if the display name was retrieved, otherwise <c>false</c></returns>
        public Boolean TryGetCommandDisplayName(String actionName, ActionEditorActionParameters actionParameters, out String displayName)
        {
            displayName = null;
            // A null display name counts as failure. This lets the caller fall back to the default
            // action name, as documented on GetCommandDisplayName.
            return this.TryGetAction(actionName, out var action) && action.TryInvokeMethod("GetCommandDisplayName", out displayName, new[] { actionParameters }) && null != displayName;
        }

        /// <summary>
        /// Tries to get an action's commmand display name.
        /// </summary>
        /// <param name="actionName">The name of an existing command action in the collection</param>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <param name="stateName">Multistate command state name</param>
        /// <param name="displayName">Command display name, or <c>null</c> otherwise</param>
        /// <returns><c>True</c> if the display name was retrieved, otherwise <c>false</c></returns>
        public Boolean TryGetCommandDisplayName(String actionName, ActionEditorActionParameters actionParameters, String stateName, out String displayName)
        {
            displayName = null;
            // The multistate method is looked up by name with two arguments, parameters and state
            // name. Only an action that defines a method with that name and those parameters can
            // succeed.
            return this.TryGetAction(actionName, out var action) && action.TryInvokeMethod("GetMultistateCommandDisplayName", out displayName, new object[] { actionParameters, stateName }) && null != displayName;
        }

        /// <summary>
        /// Tries to get the action's command image.
        /// </summary>
        /// <param name="actionName">The name of an existing command action in the collection</param>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <param name="imageSize">An image size for the requested image</param>
        /// <param name="image">Command image, or <c>null</c> otherwise</param>
        /// <returns><c>true</c> if the image could be retrieved; otherwise, <c>false</c></returns>
        public Boolean TryGetCommandImage(String actionName, ActionEditorActionParameters actionParameters, PluginImageSize imageSize, out BitmapImage image)
        {
            this.GetImageWidthAndHeight(imageSize, out var imageWidth, out var imageHeight);

            image = null;
            // A null image counts as failure, which is also the default result of GetCommandImage.
            return this.TryGetAction(actionName, out var action) && action.TryInvokeMethod("GetCommandImage", out image, new object[] { actionParameters, imageWidth, imageHeight }) && null != image;
        }

        /// <summary>
        /// Tries to get a muiltstate command image.
        /// </summary>
        /// <param name="actionName">The name of an existing command action in the collection</param>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <param name="stateName">Multistate command state name</param>
        /// <param name="imageSize">An image size for the requested image</param>
        /// <param name="image">Command image, or <c>null</c> otherwise</param>
        /// <returns><c>true</c> if the image could be retrieved; otherwise, <c>false</c></returns>
        public Boolean TryGetCommandImage(String actionName, ActionEditorActionParameters actionParameters, String stateName, PluginImageSize imageSize, out BitmapImage image)
        {
            this.GetImageWidthAndHeight(imageSize, out var imageWidth, out var imageHeight);

            image = null;
            // A null or empty state name fails before any lookup is made.
            return !String.IsNullOrEmpty(stateName) && this.TryGetAction(actionName, out var action) &&
                   action.TryInvokeMethod("GetMultistateCommandImage", out image, new object[] { actionParameters, stateName, imageWidth, imageHeight }) && null != image;
        }

        /// <summary>
        /// Tries to run an action's command.
        /// </summary>
        /// <param name="actionName">The name of an existing command action in the collection</param>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <returns><c>true</c> if the command was run successfully, otherwise <c>false</c></returns>
        public Boolean TryRunCommand(String actionName, ActionEditorActionParameters actionParameters)
        {
            // Support actions with reset, i.e. Reset-{Action} action calls {Action} action
            actionName = PluginAction.RemoveResetPrefix(actionName);
            // Only this method strips the reset prefix. The other lookups use the name as given,
            // so a reset action name does not find its source action there.
            return this.TryGetAction(actionName, out var action) && action.TryInvokeBooleanMethod("RunCommand", actionParameters);
        }

        /// <summary>
        /// Tries to process a button event for an action's command.
        /// </summary>
        /// <param name="actionName">The name of an existing command action in the collection</param>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <param name="deviceButtonEvent">An event object to process</param>
        /// <returns><see langword="True"/> if processed, <see langword="False"/> otherwise</returns>
        public Boolean TryProcessButtonEvent(String actionName, ActionEditorActionParameters actionParameters, DeviceButtonEvent2 deviceButtonEvent) =>
            this.TryGetAction(actionName, out var action) && (
                action.TryInvokeBooleanMethod("ProcessButtonEvent2", actionParameters, deviceButtonEvent) || 
                action.TryInvokeBooleanMethod("ProcessButtonEvent", actionParameters, new DeviceButtonEvent(deviceButtonEvent)));

        /// <summary>
        /// Tries to process an encoder action event for an action's adjustment.
        /// </summary>
        /// <param name="actionName">The name of an existing command action in the collection</param>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <param name="deviceEncoderEvent">An event object to process</param>
        /// <returns><see langword="True"/> if processed, <see langword="False"/> otherwise</returns>
        public Boolean TryProcessEncoderEvent(String actionName, ActionEditorActionParameters actionParameters, DeviceEncoderEvent deviceEncoderEvent) =>
            this.TryGetAction(actionName, out var action) && action.TryInvokeBooleanMethod("ProcessEncoderEvent", actionParameters, deviceEncoderEvent);

        /// <summary>
        /// Tries to process a touch action event for an action's command.
        /// </summary>
        /// <param name="actionName">The name of an existing command action in the collection</param>
        /// <param name="actionParameters"><see cref="ActionEditorActionParameters"/> object</param>
        /// <param name="deviceTouchEvent">An event object to process</param>
        /// <returns><see langword="True"/> if processed, <see langword="False"/> otherwise</returns>
        public Boolean TryProcessTouchEvent(String actionName, ActionEditorActionParameters actionParameters, DeviceTouchEvent deviceTouchEvent) =>
            this.TryGetAction(actionName, out var action) && action.TryInvokeBooleanMethod("ProcessTouchEvent", actionParameters, deviceTouchEvent);

        /// <summary>
        /// Get image width and height based on PluginImageSize
        /// </summary>
        /// <param name="imageSize"><see cref="PluginImageSize"/> object</param>
        /// <param name="imageWidth">width will set according to imageSize</param>
        /// <param name="imageHeight">height will set according to imageSize</param>
        protected void GetImageWidthAndHeight(PluginImageSize imageSize, out Int32 imageWidth, out Int32 imageHeight)
        {
            // Images are always square. Width60 maps to 50 pixels, so for example Width60 gives
            // 50×50; every other size gives 80×80.
            var staticImageWidth = PluginImageSize.Width60 == imageSize ? 50 : 80;

            imageWidth = staticImageWidth;
            imageHeight = staticImageWidth;
        }
    }

    #endregion
}
