/*
 * Base for plugin actions whose parameters, names, images and event handling are supplied at run
 * time by overriding virtual methods. The owner calls Init to attach the plugin, native API and
 * three change callbacks, then calls Load. Each public Try method routes to its virtual
 * counterpart through TryCallSafe, which turns any exception into a false or null result plus
 * trace and plugin log entries. Parameters live in a name-keyed dictionary managed by AddParameter
 * and RemoveParameter. IsEnabled gates commands, button events and touch events.
 */
namespace Zalbevan
{
    using System;
    using System.Linq;

    public abstract class PluginDynamicAction : PluginAction
    {
        protected Plugin    Plugin    { get; private set; }
        protected INativeApi NativeApi { get; private set; }
        /// <summary>
        /// Log stays null until Init sets Plugin.
        /// </summary>
        protected PluginLogFile Log => this.Plugin?.Log;
        public bool IsEnabled
        {
            get => this._isEnabled;
            // Every assignment raises an image change, even when the value is unchanged. Before
            // Init the callback is null and the notification is skipped.
            protected set
            {
                this._isEnabled = value;
                this.ActionImageChanged();
            }
        }
        private Boolean _isEnabled = true;
        /// <summary>
        /// Becomes true only at the end of Init, after all five arguments have been checked.
        /// </summary>
        protected bool IsInitialized { get; private set; } = false;
        /// <summary>
        /// Replacing an entry through the indexer means a parameter added twice under the same name
        /// keeps only the last version.
        /// </summary>
        private readonly DictionaryNoCase<PluginActionParameter> _pluginActionParameters = new DictionaryNoCase<PluginActionParameter>();
        /// <summary>
        /// Receives IsCommand || HasReset as its first value and !IsCommand as its second.
        /// </summary>
        private Action<bool, bool> _parametersChanged;
        private Action<string, string> _actionImageChanged;
        private Action<string, string> _actionAdjustmentValueChanged;
        //
        protected PluginDynamicAction(bool isCommand, bool hasReset, DeviceType supportedDevices)
           : base(isCommand, null, null, null, null, true, hasReset, null, null, supportedDevices)
        { }
        /// <summary>
        /// Unlike the constructor above, this one supplies display name, description and group, and
        /// passes false instead of true for the parameter flag. Both constructors leave Name null.
        /// </summary>
        protected PluginDynamicAction(bool isCommand, bool hasReset, string displayName, string description, string groupName, DeviceType supportedDevices)
           : base(isCommand, null, displayName, description, groupName, false, hasReset, null, null, supportedDevices)
        { }
        //
        internal void Init(Plugin plugin, INativeApi nativeApi, Action<bool, bool> parametersChanged, Action<string, string> actionImageChanged, Action<string, string> actionAdjustmentValueChanged)
        {
            // A null argument throws ArgumentNullException, leaves IsInitialized false, and keeps
            // any fields already assigned.
            this.Plugin = plugin ?? throw new ArgumentNullException(nameof(plugin));
            this.NativeApi = nativeApi ?? throw new ArgumentNullException(nameof(nativeApi));
            this._parametersChanged = parametersChanged ?? throw new ArgumentNullException(nameof(parametersChanged));
            this._actionImageChanged = actionImageChanged ?? throw new ArgumentNullException(nameof(actionImageChanged));
            this._actionAdjustmentValueChanged = actionAdjustmentValueChanged ?? throw new ArgumentNullException(nameof(actionAdjustmentValueChanged));
            //
            this.IsInitialized = true;
        }
        //
        public bool Load()
        {
            // OnLoad binds to the Func<bool> overload, so the result is true only when OnLoad
            // returns true without throwing.
            var result = this.TryCallSafe(this.OnLoad, nameof(this.OnLoad));
            if (result)
            {
                string GetCommandDisplayName(string actionParameter) => this.TryGetCommandDisplayName(actionParameter, PluginImageSize.None, out var displayName) ? displayName : this.DisplayName;
                // An existing ResetDisplayName is kept. Otherwise the command display name for a
                // null parameter fills it in.
                this.ResetDisplayName = this.ResetDisplayName ?? GetCommandDisplayName(null);
                if (this.HasParameter)
                {
                    foreach (var i in this._pluginActionParameters.Values)
                    {
                        // Each parameter gets its own reset name from the display name of its
                        // parameter value.
                        i.ResetDisplayName = i.ResetDisplayName ?? GetCommandDisplayName(i.Name);
                    }
                }
            }
            return result;
        }
        protected virtual bool OnLoad() => true;
        //
        public bool Unload() => this.TryCallSafe(this.OnUnload, nameof(this.OnUnload));
        protected virtual bool OnUnload() => true;
        //
        public bool TryGetParameters(out PluginActionParameter[] parameters) => this.TryCallSafe(() => this.GetParameters(), nameof(this.GetParameters), out parameters) && parameters != null;
        /// <summary>
        /// ToArray returns a new array, so callers cannot change the dictionary through it.
        /// </summary>
        protected virtual PluginActionParameter[] GetParameters() => this._pluginActionParameters.Values.ToArray();
        //
        public bool TryGetParameter(string actionParameter, out PluginActionParameter parameter) => this.TryCallSafe(() => this.GetParameter(actionParameter), nameof(this.GetParameter), out parameter) && parameter != null;
        public PluginActionParameter GetParameter(string actionParameter) => this._pluginActionParameters.TryGetValue(actionParameter, out var result) ? result : null;
        //
        protected void AddParameter(string name, string displayName, string groupName, string superGroupName = null, ZalbevanOperatingSystem supportedOs = ZalbevanOperatingSystem.All)
        {
            // Super group and OS come from the arguments here; description, localization and
            // devices are copied from the action.
            var parameter = new PluginActionParameter(name, displayName, this.Description, groupName, superGroupName, this.Localize, this.SupportedDevices, supportedOs);
            this._pluginActionParameters[name] = parameter;
        }
        //
        protected PluginActionParameter AddParameter(string name, string displayName, string groupName)
        {
            // A call with exactly three arguments binds to this overload rather than the one
            // above, because C# prefers the candidate that needs no default values. Group details
            // are inherited from the action.
            var parameter = new PluginActionParameter(name, displayName, this.Description, groupName, this.SuperGroupName, this.Localize, this.SupportedDevices, this.SupportedOs);
            this._pluginActionParameters[name] = parameter;
            return parameter;
        }
        //
        protected void RemoveParameter(string name) => this._pluginActionParameters.Remove(name);
        //
        protected void RemoveAllParameters() => this._pluginActionParameters.Clear();
        //
        public bool TryRunCommand(string actionParameter) => this.IsEnabled && this.TryCallSafe(() => this.RunCommand(actionParameter), nameof(this.RunCommand));
        /// <summary>
        /// Does nothing by default. TryRunCommand still reports true when the action is enabled and
        /// no exception is thrown.
        /// </summary>
        protected virtual void RunCommand(string actionParameter)
        { }
        //
        public bool TryProcessButtonEvent(string actionParameter, DeviceButtonEvent2 buttonEvent)
        {
            // Disabled actions and invalid events are rejected before any override runs.
            if (!this.IsEnabled || !buttonEvent.IsValid())
            {
                return false;
            }
            //
            if (this.TryCallSafe(() => this.ProcessButtonEvent2(actionParameter, buttonEvent), nameof(this.ProcessButtonEvent2)))
            {
                // If ProcessButtonEvent2 returns false or throws, processing falls through to the
                // legacy handler below.
                return true;
            }
            //
            switch (buttonEvent.EventType)
            {
                // Only these three event types are converted to the legacy DeviceButtonEvent; any
                // other type returns false.
                case DeviceButtonEventType.DownPress1:
                case DeviceButtonEventType.DownPress2:
                case DeviceButtonEventType.Release:
                    return this.TryCallSafe(() => this.ProcessButtonEvent(actionParameter, new DeviceButtonEvent(buttonEvent)), nameof(this.ProcessButtonEvent));
                default:
                    return false;
            }
        }
        [Obsolete("Use ProcessButtonEvent2() method instead")]
        protected virtual bool ProcessButtonEvent(string actionParameter, DeviceButtonEvent buttonEvent) => false;
        protected virtual bool ProcessButtonEvent2(string actionParameter, DeviceButtonEvent2 buttonEvent) => false;
        //
        public bool TryProcessTouchEvent(string actionParameter, DeviceTouchEvent touchEvent) => this.IsEnabled && this.TryCallSafe(() => this.ProcessTouchEvent(actionParameter, touchEvent), nameof(this.ProcessTouchEvent));
        protected virtual bool ProcessTouchEvent(string actionParameter, DeviceTouchEvent touchEvent) => false;
        //
        public bool TryGetCommandDisplayName(string actionParameter, PluginImageSize imageSize, out string displayName)
        {
            // The outcome of the call is ignored. A failure leaves displayName null, which the
            // next line replaces with DisplayName, so the method always returns true.
            this.TryCallSafe(() => this.GetCommandDisplayName(actionParameter, imageSize), nameof(this.GetCommandDisplayName), out displayName);
            displayName = displayName ?? this.DisplayName;
            return true;
        }
        /// <summary>
        /// For a parameterized action this returns the parameter's display name, or null when the
        /// parameter is unknown. The caller then turns that null into the action's DisplayName.
        /// </summary>
        protected virtual string GetCommandDisplayName(string actionParameter, PluginImageSize imageSize) => this.HasParameter && this._pluginActionParameters.TryGetValueSafe(actionParameter, out var parameter) ? parameter?.DisplayName : this.DisplayName;
        //
        public bool TryGetCommandLibraryImage(string actionParameter, out string imageFileName, out string imageLibraryName)
        {
            // True only when the override neither throws nor returns null. Both names are null
            // otherwise.
            var libraryImage = this.TryCallSafe(() => this.GetCommandLibraryImage(actionParameter), nameof(this.GetCommandLibraryImage), out var result) && result != null;
            imageFileName = libraryImage ? result.ImageName : null;
            imageLibraryName = libraryImage ? result.LibraryName : null;
            return libraryImage;
        }
        public bool TryGetCommandLibraryImage(string actionParameter, out LibraryImage libraryImage)
        {
            if (this.TryGetCommandLibraryImage(actionParameter, out var imageFileName, out var imageLibraryName))
            {
                libraryImage = new LibraryImage(imageFileName, imageLibraryName);
                return true;
            }
            else
            {
                libraryImage = null;
                return false;
            }
        }
        protected virtual LibraryImage GetCommandLibraryImage(string actionParameter) => null;
        //
        public bool TryGetCommandImage(string actionParameter, PluginImageSize imageSize, out BitmapImage image)
        {
            // Success depends only on getting a non-null image, whether the failure came from an
            // exception or from a null return.
            this.TryCallSafe(() => this.GetCommandImage(actionParameter, imageSize), nameof(this.GetCommandImage), out image);
            return image != null;
        }
        protected virtual BitmapImage GetCommandImage(string actionParameter, PluginImageSize imageSize) => null;
        //
        public bool TryGetProfileActionData(out PluginProfileActionData profileActionData)
        {
            // Reports failure when the override throws or returns null.
            this.TryCallSafe(() => this.GetProfileActionData(), nameof(this.GetProfileActionData), out profileActionData);
            return profileActionData != null;
        }
        protected virtual PluginProfileActionData GetProfileActionData() => null;
        //
        protected void ParametersChanged() => this._parametersChanged?.Invoke(this.IsCommand || this.HasReset, !this.IsCommand);
        //
        protected void ActionImageChanged(string actionParameter) => this._actionImageChanged?.Invoke(this.Name, actionParameter);
        /// <summary>
        /// Passes null as the parameter along with this action's Name.
        /// </summary>
        protected void ActionImageChanged() => this._actionImageChanged?.Invoke(this.Name, null);
        //
        protected void AdjustmentValueChanged(string actionParameter) => this._actionAdjustmentValueChanged?.Invoke(this.Name, actionParameter);
        /// <summary>
        /// Passes null as the parameter, unlike the overload that forwards a specific one.
        /// </summary>
        protected void AdjustmentValueChanged() => this._actionAdjustmentValueChanged?.Invoke(this.Name, null);
        //
        protected bool TryCallSafe(Action action, string methodName)
        {
            // A null delegate is traced and reported as failure without throwing.
            if (action == null)
            {
                Tracer.Error(this.GetType().FullName + "." + methodName + ": null action");
                return false;
            }
            //
            try
            {
                action.Invoke();
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(this.GetType().FullName + "." + methodName + "() action failed", ex);
                this.LogException(ex, methodName);
                return false;
            }
        }
        protected bool TryCallSafe<T>(Func<T> action, string methodName, out T result)
        {
            // The out value is assigned before anything else, so it is default(T) on every failure
            // path.
            result = default(T);
            if (action == null)
            {
                Tracer.Error(this.GetType().FullName + "." + methodName + ": null func");
                return false;
            }
            //
            try
            {
                result = action.Invoke();
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(this.GetType().FullName + "." + methodName + "() func failed", ex);
                this.LogException(ex, methodName);
                return false;
            }
        }
        /// <summary>
        /// False when the call throws or when the function itself returns false.
        /// </summary>
        protected bool TryCallSafe(Func<bool> action, string methodName) => this.TryCallSafe(action, methodName, out var result) && result;
        /// <summary>
        /// A failed call yields null rather than a partial result.
        /// </summary>
        protected string TryCallSafe(Func<string> action, string methodName) => this.TryCallSafe(action, methodName, out var result) ? result : null;
        //
        private void LogException(Exception ex, string methodName)
        {
            // The exception entry is surrounded by blank lines in the plugin log.
            this.Log.WriteLine();
            this.Log.Error(ex, " => EXCEPTION in " + this.GetType().FullName + "." + methodName + "()");
            this.Log.WriteLine();
        }
    }
}
