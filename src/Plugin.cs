/*
 * Serves as the base of a plugin. It gathers the plugin's actions from an embedded configuration
 * file, from reflection over the plugin's own assembly (dynamic actions, action editor actions,
 * dynamic pages and command folders) and from derived classes, and keeps them in one
 * case-insensitive name registry that is mirrored into the layout items of every mode and submode.
 * InternalLoad must run first: it sets the native services, reads both configurations, supplies a
 * default mode and creates the command and adjustment queues. TryLoad then discovers the actions,
 * and TryUnload stops the queues and tears everything down in the opposite order. Queued commands
 * and adjustments go to the first collection that claims the action name, ending at the virtual
 * RunCommand or ApplyAdjustment. Display names, images and values are found through similar chains
 * run under a timed helper, with Configuration2 as the fallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Zalbevan {
    /// <summary>
    /// Abstract base for a plugin. Derived classes override the virtual hooks (RunCommand,
    /// ApplyAdjustment, the TryGet image, name and value methods, Load, Unload), while this class
    /// owns discovery, dispatch and the action registry; the debugger view shows the name and the
    /// current mode and submode.
    /// </summary>
    [DebuggerDisplay("Name '{Name}' CurrentMode '{CurrentMode?.Name}' CurrentSubMode '{CurrentSubMode?.Name}'")]
    public abstract class Plugin : IDisposable {
        /// <summary>
        /// Limit passed to the timed helpers for every OnLoad, OnUnload, Load and Unload call of
        /// action editor actions, dynamic actions and dynamic pages; an item whose load call the
        /// helper reports as failed is skipped rather than registered.
        /// </summary>
        private const int ActionEditorActionLoadAndUnloadTimeout = 5000;
        /// <summary>
        /// Reserved action names for the two synthetic folder actions, matched case-insensitively;
        /// ShouldActionBeUnassigned never unassigns the dynamic folder name.
        /// </summary>
        private const string CommandFolderActionName = "#CommandFolder";
        private const string DynamicFolderActionName = "#DynamicFolder";
        private const string DefaultAuthor = "ZalbeVan Ltd.";
        private const string DefaultHomepage = "https://www.vendor.example";
        private const string CopyrightFormat = "Copyright © 2017-{0} {1}";

        /// <summary>
        /// Generic commands kept out of the localization files. The test is a case-insensitive
        /// substring search in this one string, so any generic action whose name occurs anywhere
        /// inside it is skipped, for example ChangeWorkspace or ChangeWheelPage.
        /// </summary>
        private static readonly string _genericLinkCommands = "@ChangeWorkspace@ChangeTouchPage@ChangeEncoderPage@ChangeWheelPage";

        /// <summary>
        /// Adapter handed to every action editor action so it can raise this plugin's events;
        /// created on the first load and reused on later reloads.
        /// </summary>
        private ActionEditorActionsEvents _actionEditorActionsEvents;
        /// <summary>
        /// Both queues are created by InternalLoad; enqueueing and TryUnload use them, so nothing
        /// can be queued or stopped before that.
        /// </summary>
        private PluginCommandQueue _commandQueue;
        private PluginAdjustmentQueue _adjustmentQueue;
        /// <summary>
        /// Single registry of every action the plugin exposes: configuration actions, dynamic and
        /// action editor actions with their reset actions, dynamic page commands and the command
        /// folder action. Keys ignore case, so "Volume" and "volume" are one entry. AddAction and
        /// RemoveAction keep the mode layout items in step with it; the page collections write to
        /// it directly.
        /// </summary>
        private readonly Dictionary<string, PluginAction> _actions = new Dictionary<string, PluginAction>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Makes Dispose(bool) run its cleanup once.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Host-facing notifications. ActionImageChanged, AdjustmentValueChanged,
        /// ExecuteGenericActionRequest and PluginActionsChangedRequest are raised through
        /// Helpers.BeginInvoke; the others are invoked directly on the caller's thread.
        /// </summary>
        public event EventHandler<PluginActionEditorListboxItemsChangedEventArgs> ActionEditorListboxItemsChanged;
        public event EventHandler<PluginActionEditorControlsInvalidatedEventArgs> ActionEditorControlsInvalidated;
        public event EventHandler<PluginStatusChangedEventArgs> PluginStatusChanged;
        /// <summary>
        /// Handlers must fill the event args before returning: TryGetPluginSetting and
        /// ListPluginSettings read the results right after the synchronous invoke.
        /// </summary>
        public event EventHandler<PluginSettingRequestEventArgs> PluginSettingRequest;
        public event EventHandler<DynamicPageActionsChangedEventArgs> DynamicPageActionsChanged;
        public event EventHandler<ActionStateChangedEventArgs> ActionImageChanged;
        public event EventHandler<ActionStateChangedEventArgs> AdjustmentValueChanged;
        public event EventHandler<PluginModeChangedEventArgs> ModeChanged;
        public event EventHandler<ExecuteGenericActionRequestEventArgs> ExecuteGenericActionRequest;
        public event EventHandler<PluginActionsChangedEventArgs> PluginActionsChangedRequest;

        /// <summary>
        /// Runs before the host has attached any services: NativeApi, ClientApplication, Modes and
        /// the configurations stay null until InternalLoad.
        /// </summary>
        public Plugin() {
            var type = GetType();
            // Removes every occurrence of "Plugin" from the runtime type name, so a class named
            // AudioPluginPlugin gets the name Audio. This name keys the log, the settings requests
            // and all action strings.
            Name = type.Name.Replace("Plugin", "");
            Log = new PluginLogFile(Name);
            // Finds the assembly that defines the concrete plugin type by scanning every loaded
            // assembly. GetAssemblyTypes tolerates assemblies whose types cannot all load. If no
            // assembly matches, Assembly stays null, which the trace below tolerates through ?.
            Assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(assembly => GetAssemblyTypes(assembly).Any(t => t == type));
            Tracer.Trace("Plugin '" + Name + "' '" + Assembly?.FullName + "'");
            // Provisional info built from Name alone; LoadConfiguration and LoadConfiguration2
            // replace it.
            Info = new PluginInfo(Name, Name);
            ServiceEvents = new PluginServiceEvents(Name);
            // No handler can be attached while the constructor runs, so this only sets the initial
            // PluginStatus and notifies nobody.
            OnPluginStatusChanged(Zalbevan.PluginStatus.Normal, "Plugin successfully loaded", "https://www.vendor.example/support/", null);
        }

        protected INativeMethods NativeMethods { get; private set; }

        protected INativeGui NativeGui { get; private set; }

        public INativeApi NativeApi { get; private set; }

        public KeyboardApi KeyboardApi { get; private set; }

        public ClientApplication ClientApplication { get; private set; }

        public Assembly Assembly { get; }

        public string Name { get; protected set; }

        public PluginInfo Info { get; private set; }

        public PluginMode[] Modes { get; protected set; }

        public PluginMode CurrentMode { get; protected set; }

        public PluginMode CurrentSubMode { get; protected set; }

        /// <summary>
        /// The submode when one is active, otherwise the mode; null only when both are null.
        /// </summary>
        public PluginMode CurrentModeOrSubmode => CurrentSubMode ?? CurrentMode;

        public virtual bool IsHiddenPlugin => false;

        public virtual bool HasNoApplication => false;

        public virtual bool UsesApplicationApiOnly => false;

        /// <summary>
        /// True only for a visible plugin that works through the application API alone and for
        /// which PluginExtensions.HasOnlyOneMode returns true.
        /// </summary>
        public bool CanBeUsedAsAdditionalPlugin => UsesApplicationApiOnly && !IsHiddenPlugin && PluginExtensions.HasOnlyOneMode(this);

        public PluginServiceEvents ServiceEvents { get; }

        public PluginLogFile Log { get; }

        public virtual bool IsRemotePlugin => false;

        public PluginStatusMessage PluginStatus { get; private set; }

        /// <summary>
        /// Layout configuration that GetConfiguration2 returns for most device types;
        /// Configuration3 serves the rest. Both are set only when the assembly carries
        /// PluginConfiguration2.xml, so their readers guard against null.
        /// </summary>
        public PluginConfiguration2 Configuration2 { get; protected set; }

        public PluginConfiguration2 Configuration3 { get; protected set; }

        public PluginLocalizationEngine Localization { get; private set; }

        public ActionEditorCommandCollection ActionEditorCommands { get; } = new ActionEditorCommandCollection();

        public ActionEditorAdjustmentCollection ActionEditorAdjustments { get; } = new ActionEditorAdjustmentCollection();

        public PluginDynamicCommands DynamicCommands { get; } = new PluginDynamicCommands();

        public PluginDynamicAdjustments DynamicAdjustments { get; } = new PluginDynamicAdjustments();

        public PluginDynamicButtonPages DynamicButtonPages { get; } = new PluginDynamicButtonPages();

        public PluginDynamicEncoderPages DynamicEncoderPages { get; } = new PluginDynamicEncoderPages();

        public PluginCommandFolders CommandFolders { get; } = new PluginCommandFolders();

        /// <summary>
        /// Device filter for the plugin as a whole; it defaults to every device type.
        /// </summary>
        public DeviceType SupportedDevices { get; set; } = DeviceType.All;

        public bool IsDeveloperPlugin { get; set; }

        public PluginPreferenceCollection PluginPreferences { get; } = new PluginPreferenceCollection();

        // Action editor actions

        public ActionEditorAction GetActionEditorAction(string actionName) {
            // Same lookup as TryGetActionEditorAction, but an unknown name logs a warning and
            // returns null.
            if (TryGetActionEditorAction(actionName, out var actionEditorAction)) {
                return actionEditorAction;
            }

            Tracer.Warning("Action editor action not found: '" + Name + "'/'" + actionName + "'");
            return null;
        }

        public bool TryGetActionEditorAction(string actionName, out ActionEditorAction actionEditorAction) {
            // Commands are searched before adjustments, so a name used by both resolves to the
            // command.
            if (ActionEditorCommands.TryGetAction(actionName, out var command)) {
                actionEditorAction = command;
            } else if (ActionEditorAdjustments.TryGetAction(actionName, out var adjustment)) {
                actionEditorAction = adjustment;
            } else {
                actionEditorAction = null;
            }

            return actionEditorAction != null;
        }

        private void LoadActionEditorActions() {
            // The adapter is reused across reloads. Both collections are emptied so that a reload
            // starts from nothing.
            _actionEditorActionsEvents = _actionEditorActionsEvents ?? new ActionEditorActionsEvents(this);
            ActionEditorCommands.Clear();
            ActionEditorAdjustments.Clear();

            var baseTypeName = typeof(ActionEditorAction).FullName;
            Tracer.Verbose("Loading action editor actions");

            // Instantiates each concrete subclass of ActionEditorAction in the plugin's assembly,
            // with no constructor arguments; the base type is matched by its full name.
            foreach (var type in AssemblyExtensions.EnumerateConcreteClasses(Assembly, baseTypeName)) {
                try {
                    Tracer.Verbose("(" + GetType().Name + ") Action editor action found: '" + type.FullName + "'");

                    var action = TypeExtensions.CreateInstance(type, Array.Empty<object>()) as ActionEditorAction;
                    if (action == null) {
                        Tracer.Warning("Cannot create action editor action '" + type.FullName + "'");
                        continue;
                    }

                    // Initialize must come before OnLoad so the action has its plugin and event
                    // adapter when its own load code runs.
                    action.Initialize(this, _actionEditorActionsEvents);

                    // OnLoad is invoked by name under the shared limit; when the helper reports
                    // failure, the action is dropped and never registered.
                    if (!ObjectExtensions.TryInvokeMethodWithTimeout(action, "OnLoad", ActionEditorActionLoadAndUnloadTimeout, Array.Empty<object>())) {
                        continue;
                    }

                    if (action is ActionEditorCommand command) {
                        ActionEditorCommands.AddAction(command);
                    } else if (action is ActionEditorAdjustment adjustment) {
                        ActionEditorAdjustments.AddAction(adjustment);
                        // An adjustment with a reset also registers a separate reset action named
                        // by GetResetActionName. The editor-supplied ResetCommandDisplayName wins
                        // over the generated display name, and the reset action is registered
                        // before the adjustment itself.
                        if (adjustment.HasReset) {
                            var resetAction = adjustment.CreateResetAction(adjustment.GetResetActionName(), adjustment.ResetCommandDisplayName ?? adjustment.GetResetDisplayName(), (KeyboardShortcut)null);
                            AddAction(resetAction, true);
                        }
                    }

                    // Registers the action and adds a layout item for it to every mode and
                    // submode; AddLayoutItems walks Modes, so InternalLoad must have set it.
                    AddAction(action, true);
                } catch (Exception e) {
                    Tracer.Warning(e, "Cannot add action editor action '" + type.Name + "'");
                }
            }
        }

        private void UnloadActionEditorActions() {
            Tracer.Verbose("Unloading action editor actions");
            // Commands are torn down before adjustments.
            UnloadActionEditorActions<ActionEditorCommand>(ActionEditorCommands);
            UnloadActionEditorActions<ActionEditorAdjustment>(ActionEditorAdjustments);
        }

        private void UnloadActionEditorActions<T>(ActionEditorActionCollection<T> actions) where T : ActionEditorAction {
            foreach (var action in actions.GetActions()) {
                try {
                    // Registry and layout entries go first, the reset action included; then
                    // OnUnload runs under the shared limit and Terminate releases the action.
                    RemoveAction(action.Name);
                    if (action.HasReset) {
                        RemoveAction(action.GetResetActionName());
                    }
                    ObjectExtensions.TryInvokeMethodWithTimeout(action, "OnUnload", ActionEditorActionLoadAndUnloadTimeout, Array.Empty<object>());
                    action.Terminate();
                } catch (Exception e) {
                    Tracer.Warning(e, "Cannot remove action editor action '" + action.Name + "'");
                }
            }

            actions.Clear();
        }

        // Commands and adjustments

        public void EnqueueCommand(ActionString actionString, ActionEditorActionParameters actionParameters) {
            // Requires InternalLoad to have created the queue; the command runs later, when the
            // queue invokes ProcessCommandQueue.
            _commandQueue.Enqueue(actionString, actionParameters);
        }

        private void ProcessCommandQueue() {
            // Drains every queued entry in one call. A plain action string tries command folders,
            // dynamic button pages, encoder pages, dynamic commands and then dynamic adjustments;
            // the first that accepts the name wins, and only an unclaimed name reaches RunCommand.
            // An entry with action editor parameters goes to the editor commands, then to the
            // editor adjustments.
            while (_commandQueue.TryDequeue(out var actionString, out var actionParameters)) {
                var actionName = actionString.ActionName;

                if (actionParameters == null) {
                    var actionParameter = actionString.ActionParameter;
                    // DynamicAdjustments is asked as well because its TryRunCommand strips the
                    // reset prefix and its lookup also knows reset names, so running a dynamic
                    // adjustment's reset command lands on that adjustment.
                    if (!CommandFolders.TryRunCommand(actionName, actionParameter)
                        && !DynamicButtonPages.TryRunCommand(actionName, actionParameter)
                        && !DynamicEncoderPages.TryRunCommand(actionName, actionParameter)
                        && !DynamicCommands.TryRunCommand(actionName, actionParameter)
                        && !DynamicAdjustments.TryRunCommand(actionName, actionParameter)) {
                        RunCommand(actionName, actionParameter);
                    }
                } else if (!ActionEditorCommands.TryRunCommand(actionName, actionParameters) && !ActionEditorAdjustments.TryRunCommand(actionName, actionParameters)) {
                    // Editor actions have no virtual fallback; an unknown name is only logged.
                    Tracer.Warning("Unknown command with action parameters: '" + Name + "___" + actionName + "'");
                }
            }
        }

        /// <summary>
        /// Fallback for plain commands that no folder, dynamic page or dynamic action claimed; the
        /// base does nothing.
        /// </summary>
        public virtual void RunCommand(string commandName, string parameter) {
        }

        public void EnqueueAdjustment(ActionString actionString, ActionEditorActionParameters actionParameters, int diff) {
            // Requires InternalLoad to have created the queue; the queue later calls
            // ProcessAdjustmentQueue with the diff it holds for the entry.
            _adjustmentQueue.EnqueueOrUpdate(actionString, actionParameters, diff);
        }

        private void ProcessAdjustmentQueue() {
            // A plain string tries encoder pages, then dynamic adjustments, and only then the
            // virtual ApplyAdjustment; an entry with editor parameters goes to the editor
            // adjustments alone. diff is passed on unchanged.
            while (_adjustmentQueue.TryDequeue(out var actionString, out var actionParameters, out var diff)) {
                var actionName = actionString.ActionName;

                if (actionParameters == null) {
                    var actionParameter = actionString.ActionParameter;
                    if (!DynamicEncoderPages.TryApplyAdjustment(actionName, actionParameter, diff) && !DynamicAdjustments.TryApplyAdjustment(actionName, actionParameter, diff)) {
                        ApplyAdjustment(actionName, actionParameter, diff);
                    }
                } else if (!ActionEditorAdjustments.TryApplyAdjustment(actionName, actionParameters, diff)) {
                    Tracer.Warning("Unknown adjustment with action parameters: '" + Name + "___" + actionName + "'");
                }
            }
        }

        /// <summary>
        /// Fallback for adjustments that nothing else claimed; the base ignores them.
        /// </summary>
        public virtual void ApplyAdjustment(string adjustmentName, string parameter, int diff) {
        }

        public virtual bool TryProcessButtonEvent(string actionName, string actionParameter, DeviceButtonEvent2 deviceButtonEvent) {
            // Dynamic commands are asked first, and the result is true as soon as one collection
            // reports that it handled the event; a false tells the caller that no dynamic action
            // took it.
            return DynamicCommands.TryProcessButtonEvent(actionName, actionParameter, deviceButtonEvent) || DynamicAdjustments.TryProcessButtonEvent(actionName, actionParameter, deviceButtonEvent);
        }

        public virtual bool TryProcessButtonEvent(string actionName, ActionEditorActionParameters actionParameters, DeviceButtonEvent2 deviceButtonEvent) {
            // Same order for editor actions: commands, then adjustments.
            return ActionEditorCommands.TryProcessButtonEvent(actionName, actionParameters, deviceButtonEvent) || ActionEditorAdjustments.TryProcessButtonEvent(actionName, actionParameters, deviceButtonEvent);
        }

        public virtual bool TryProcessEncoderEvent(string actionName, string actionParameter, DeviceEncoderEvent deviceEncoderEvent) {
            // Encoder events reach adjustments only, so commands are not consulted.
            return DynamicAdjustments.TryProcessEncoderEvent(actionName, actionParameter, deviceEncoderEvent);
        }

        public virtual bool TryProcessEncoderEvent(string actionName, ActionEditorActionParameters actionParameters, DeviceEncoderEvent deviceEncoderEvent) {
            return ActionEditorAdjustments.TryProcessEncoderEvent(actionName, actionParameters, deviceEncoderEvent);
        }

        public virtual bool TryProcessTouchEvent(string actionName, string actionParameter, DeviceTouchEvent deviceTouchEvent) {
            // Touch events follow the button order: commands, then adjustments.
            return DynamicCommands.TryProcessTouchEvent(actionName, actionParameter, deviceTouchEvent) || DynamicAdjustments.TryProcessTouchEvent(actionName, actionParameter, deviceTouchEvent);
        }

        public virtual bool TryProcessTouchEvent(string actionName, ActionEditorActionParameters actionParameters, DeviceTouchEvent deviceTouchEvent) {
            return ActionEditorCommands.TryProcessTouchEvent(actionName, actionParameters, deviceTouchEvent) || ActionEditorAdjustments.TryProcessTouchEvent(actionName, actionParameters, deviceTouchEvent);
        }

        // Plugin status

        public void OnPluginStatusChanged(PluginStatus status, string message) {
            // Short form with no support link.
            OnPluginStatusChanged(status, message, null, null);
        }

        public void OnPluginStatusChanged(PluginStatus status, string message, string supportUrl, string supportUrlTitle) {
            // The stored status is replaced before handlers run, so a handler reading PluginStatus
            // sees the new message.
            PluginStatus = new PluginStatusMessage(Name, status, message, supportUrl, supportUrlTitle);
            PluginStatusChanged?.Invoke(this, new PluginStatusChangedEventArgs(PluginStatus));
        }

        [Obsolete("Please use overload instead")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnPluginStatusChanged(PluginStatus status, string message, string supportUrl) {
            OnPluginStatusChanged(status, message, supportUrl, null);
        }

        // Plugin settings

        public bool TryGetPluginSetting(string settingName, out string settingValue) {
            // Settings live with the host. The request is raised synchronously, and a handler
            // answers by filling the event args. The value is returned only when the handler
            // marked the setting as existing; otherwise settingValue is null even if a value was
            // filled in.
            var eventArgs = new PluginSettingRequestEventArgs(PluginSettingRequestType.GetSetting, Name, settingName, null, false);
            PluginSettingRequest?.Invoke(this, eventArgs);
            settingValue = eventArgs.SettingExists ? eventArgs.SettingValue : null;
            return eventArgs.SettingExists;
        }

        public void SetPluginSetting(string settingName, string settingValue) {
            // Defaults to no online backup.
            SetPluginSetting(settingName, settingValue, false);
        }

        public void SetPluginSetting(string settingName, string settingValue, bool backupOnline) {
            // With no subscriber the call does nothing, and no error is reported.
            PluginSettingRequest?.Invoke(this, new PluginSettingRequestEventArgs(PluginSettingRequestType.SetSetting, Name, settingName, settingValue, backupOnline));
        }

        public void DeletePluginSetting(string settingName) {
            PluginSettingRequest?.Invoke(this, new PluginSettingRequestEventArgs(PluginSettingRequestType.DeleteSetting, Name, settingName, null, false));
        }

        public string[] ListPluginSettings() {
            // The names come straight from the handler; with no subscriber the result is whatever
            // the args held after construction.
            var eventArgs = new PluginSettingRequestEventArgs(PluginSettingRequestType.ListSettings, Name, null, null, false);
            PluginSettingRequest?.Invoke(this, eventArgs);
            return eventArgs.SettingNames;
        }

        // Configuration

        protected virtual void LoadConfiguration() {
            // First pass: builds Info from assembly attributes, each with its own fallback. The
            // title falls back to Name, the description to an empty string and the company to
            // DefaultAuthor.
            var displayName = GetAttribute<AssemblyTitleAttribute>()?.Title ?? Name;
            var description = GetAttribute<AssemblyDescriptionAttribute>()?.Description ?? "";
            var author = GetAttribute<AssemblyCompanyAttribute>()?.Company ?? DefaultAuthor;
            var copyright = GetAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? string.Format(CopyrightFormat, DateTime.Now.Year, Info.Author);

            // At this stage the version is the assembly version.
            Info = new PluginInfo(Name, displayName, description, author, copyright, Assembly.GetName().Version.ToString(), DefaultHomepage);

            // The XML configuration is optional; without it Modes stays unset and InternalLoad
            // supplies the single default mode.
            var configurationXml = ReadResourceFile("PluginConfiguration.xml");
            if (!string.IsNullOrEmpty(configurationXml)) {
                Tracer.Trace("Reading PluginConfiguration.xml file of plugin '" + Name + "'");

                var verifier = new PluginConfigurationVerifier();
                verifier.Verify(configurationXml);

                var reader = new PluginConfigurationReader();
                reader.Read(Name, configurationXml);

                // The plugin element is optional in the file; without it Info stays as built above.
                if (reader.PluginInfo != null) {
                    Info = new PluginInfo(reader.PluginInfo);
                }
                // The file must declare at least one mode. The first mode becomes current, and
                // when it has submodes, its first submode becomes the current submode.
                Modes = reader.PluginModes;
                CurrentMode = Modes[0];
                CurrentSubMode = CurrentMode.HasSubModes ? CurrentMode.GetSubModes()[0] : null;
                // Configuration actions are registered without generated layout items, unlike
                // discovered actions, which get one per mode and submode.
                AddActions(reader.PluginActions, false);
            }

            // Second pass: fills only the values that are still null after the file, so anything
            // the file set wins. For example, a file without a description leaves the assembly
            // description, or an empty string.
            Info.DisplayName = Info.DisplayName ?? GetAttribute<AssemblyTitleAttribute>()?.Title ?? Name;
            Info.Description = Info.Description ?? GetAttribute<AssemblyDescriptionAttribute>()?.Description ?? "";
            Info.Author = Info.Author ?? GetAttribute<AssemblyCompanyAttribute>()?.Company ?? DefaultAuthor;
            Info.Copyright = Info.Copyright ?? GetAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? string.Format(CopyrightFormat, DateTime.Now.Year, Info.Author);
            Info.Version = Info.Version ?? Assembly.GetName().Version.ToString();
            Info.Homepage = Info.Homepage ?? DefaultHomepage;
        }

        private T GetAttribute<T>() {
            // Only attributes declared on the assembly count. The first one is used, and
            // default(T), which is null for these attribute types, is returned when there is none.
            var attributes = Assembly.GetCustomAttributes(typeof(T), false);
            return attributes.Length == 0 ? default(T) : (T)attributes[0];
        }

        protected virtual void LoadConfiguration2() {
            // Each configuration prefers its locally saved copy; only when none loads is the
            // embedded default read and saved locally. Any plugin info fields that are still
            // missing are then taken from Info.
            void CreateConfiguration(PluginConfiguration2 configuration) {
                if (!configuration.LoadLocal()) {
                    LoadDefaultConfiguration2(configuration);
                }

                configuration.PluginInfo.DisplayName = configuration.PluginInfo.DisplayName ?? Info.DisplayName;
                configuration.PluginInfo.Description = configuration.PluginInfo.Description ?? Info.Description;
                configuration.PluginInfo.Author = configuration.PluginInfo.Author ?? Info.Author;
                configuration.PluginInfo.Copyright = configuration.PluginInfo.Copyright ?? Info.Copyright;
                configuration.PluginInfo.Version = configuration.PluginInfo.Version ?? Info.Version;
                configuration.PluginInfo.Homepage = configuration.PluginInfo.Homepage ?? Info.Homepage;
            }

            // Both configurations exist only when the assembly carries PluginConfiguration2.xml;
            // otherwise they stay null and Info is kept.
            if (!AssemblyExtensions.FileExists(Assembly, "PluginConfiguration2.xml")) {
                return;
            }

            Configuration2 = new PluginConfiguration2(this, DeviceType.Zalbevan20);
            CreateConfiguration(Configuration2);

            Configuration3 = new PluginConfiguration2(this, DeviceType.Zalbevan30);
            CreateConfiguration(Configuration3);

            // Info becomes the first configuration's info, which was completed above from the
            // earlier Info.
            Info = Configuration2.PluginInfo;
        }

        public string GetDefaultConfigurationXml(DeviceType deviceType) {
            // Devices that pass IsZalbevan30 prefer PluginConfiguration3.xml and fall back to
            // PluginConfiguration2.xml. Every other device uses PluginConfiguration2.xml.
            var fileName = DeviceTypeExtensions.IsZalbevan30(deviceType) ? AssemblyExtensions.FindFile(Assembly, "PluginConfiguration3.xml") : null;
            // When the preferred file is absent, fileName is null and the fallback file is
            // searched.
            fileName = fileName ?? AssemblyExtensions.FindFile(Assembly, "PluginConfiguration2.xml");
            return ReadResourceFile(fileName);
        }

        private void LoadDefaultConfiguration2(PluginConfiguration2 configuration) {
            var configurationXml = GetDefaultConfigurationXml(configuration.DeviceType);
            configuration.LoadXml(configurationXml);
            // Saving right after loading means that the next LoadLocal finds this copy instead of
            // the embedded default.
            configuration.SaveLocal();
        }

        public void ResetConfiguration2(DeviceType deviceType) {
            // Order matters: the local copy is deleted, the default is loaded and saved again, and
            // only then are listeners told that the configuration changed.
            var configuration = GetConfiguration2(deviceType);
            configuration.DeleteLocal();
            LoadDefaultConfiguration2(configuration);
            configuration.SendModifiedEvent();
        }

        public void ClearConfiguration2(DeviceType deviceType) {
            GetConfiguration2(deviceType).ClearLayout();
        }

        public PluginConfiguration2 GetConfiguration2(DeviceType deviceType) {
            // Any device type that does not pass IsZalbevan30, All included, maps to
            // Configuration2.
            return DeviceTypeExtensions.IsZalbevan30(deviceType) ? Configuration3 : Configuration2;
        }

        public string ReadResourceFile(string fileName) {
            // FindFile resolves the short file name to a resource of the assembly. A missing file
            // is logged and returns null, which LoadConfiguration treats as having no
            // configuration file.
            var resourceName = AssemblyExtensions.FindFile(Assembly, fileName);
            if (string.IsNullOrEmpty(resourceName)) {
                Tracer.Warning("'" + fileName + "' file not found for '" + Name + "' plugin");
                return null;
            }

            return AssemblyExtensions.ReadTextFile(Assembly, resourceName);
        }

        // Dynamic actions

        public PluginDynamicAction CreateDynamicAction(Type type) {
            try {
                // The type needs a public parameterless constructor. A type that is not a
                // PluginDynamicAction gives null and a warning; any exception, a null type
                // included, is logged and also yields null.
                var dynamicAction = Activator.CreateInstance(type) as PluginDynamicAction;
                if (dynamicAction == null) {
                    Log.Warning("Cannot create dynamic action '" + type?.FullName + "' as it is not inherited from PluginDynamicAction class");
                    return null;
                }

                // Init hands the action callbacks into this plugin for action list, image and
                // value changes. The image and value callbacks bind to the two-argument overloads,
                // which work out affectsAllParameters themselves.
                dynamicAction.Init(this, NativeApi, new Action<bool, bool>(PluginActionsChanged), new Action<string, string>(OnActionImageChanged), new Action<string, string>(OnAdjustmentValueChanged));
                return dynamicAction;
            } catch (Exception e) {
                Log.Warning(e, "Cannot create dynamic action '" + type?.FullName + "'");
                return null;
            }
        }

        private void LoadDynamicActions() {
            // Both collections are emptied first, so a reload starts fresh.
            DynamicCommands.RemoveAllActions();
            DynamicAdjustments.RemoveAllActions();

            var count = 0;
            var baseTypeName = typeof(PluginDynamicAction).FullName;

            // Every type in the assembly, public or not, is considered when it is a concrete class
            // that derives from PluginDynamicAction by full name.
            foreach (var type in Assembly.GetTypes()) {
                if (!type.IsClass || type.IsAbstract || type.IsInterface || !TypeExtensions.IsInheritedFrom(type, baseTypeName)) {
                    continue;
                }

                try {
                    Tracer.Verbose("(" + GetType().Name + ") Dynamic action found: '" + type.FullName + "'");

                    var dynamicAction = CreateDynamicAction(type);
                    if (dynamicAction == null) {
                        continue;
                    }

                    // Load runs under the shared limit; an action whose Load the helper reports as
                    // failed is skipped and never registered.
                    if (!Helpers.TryExecuteBooleanFunc(new Func<bool>(dynamicAction.Load), ActionEditorActionLoadAndUnloadTimeout)) {
                        continue;
                    }

                    if (dynamicAction is PluginDynamicCommand dynamicCommand) {
                        DynamicCommands.AddAction(dynamicCommand);
                    } else if (dynamicAction is PluginDynamicAdjustment dynamicAdjustment) {
                        DynamicAdjustments.AddAction(dynamicAdjustment);
                        // A dynamic adjustment with a reset also gets a separate reset action,
                        // registered before the adjustment itself.
                        if (dynamicAdjustment.HasReset) {
                            var resetAction = dynamicAdjustment.CreateResetAction(dynamicAdjustment.GetResetActionName(), dynamicAdjustment.GetResetDisplayName(), (KeyboardShortcut)null);
                            AddAction(resetAction, true);
                        }
                    }

                    AddAction(dynamicAction, true);
                    // Counted only once the action and its layout items are registered, so types
                    // that failed are not counted.
                    count++;
                    Log.Verbose("Dynamic action loaded: '" + type.FullName + "'");
                } catch (Exception e) {
                    Log.Warning(e, "Cannot add dynamic action '" + type.Name + "'");
                }
            }

            Log.Info(string.Format("{0} dynamic actions added", count));
        }

        private void UnloadDynamicActions<T>(PluginDynamicActions<T> dynamicActions) where T : PluginDynamicAction {
            // Registry and layout entries go first, the reset included; then the action's own
            // Unload runs under the shared limit. The collection itself is not emptied here;
            // LoadDynamicActions clears it on the next load.
            foreach (T dynamicAction in dynamicActions) {
                try {
                    RemoveAction(dynamicAction.Name);
                    if (dynamicAction.HasReset) {
                        RemoveAction(dynamicAction.GetResetActionName());
                    }
                    Helpers.TryExecuteBooleanFunc(new Func<bool>(dynamicAction.Unload), ActionEditorActionLoadAndUnloadTimeout);
                } catch (Exception e) {
                    Tracer.Warning(e, "Cannot remove dynamic action '" + dynamicAction.Name + "'");
                }
            }
        }

        // Dynamic pages

        protected T GetDynamicPage<T>() where T : PluginDynamicPageBase {
            // A page is found only when its Name equals T's full type name, ignoring case; button
            // pages are searched before encoder pages. If the matching page is not a T, the cast
            // gives null.
            var dynamicPageName = typeof(T).FullName;

            if (TryFindDynamicPage(DynamicButtonPages.GetPages(), dynamicPageName, out T dynamicPage) || TryFindDynamicPage(DynamicEncoderPages.GetPages(), dynamicPageName, out dynamicPage)) {
                return dynamicPage;
            }

            return null;
        }

        private static bool TryFindDynamicPage<T>(IEnumerable<PluginDynamicPageBase> pages, string dynamicPageName, out T dynamicPage) where T : PluginDynamicPageBase {
            foreach (var page in pages) {
                if (StringExtensions.EqualsNoCase(page.Name, dynamicPageName)) {
                    dynamicPage = page as T;
                    return true;
                }
            }

            dynamicPage = null;
            return false;
        }

        protected void OnDynamicPageActionsChanged(string pageName) {
            // Raised synchronously, with the plugin name and the name of the changed page.
            DynamicPageActionsChanged?.Invoke(this, new DynamicPageActionsChangedEventArgs(Name, pageName));
        }

        // Localization

        public void WriteStringsToLocalize(string extension) {
            // Writes the main XLIFF file. One section holds the plugin's resource strings; then
            // each mode from PluginExtensions.GetFlatModes gets a section with its commands, its
            // adjustments and the group names they use.
            var filePath = XliffFileWriter.CreateXliffFilePath(extension, Assembly, PluginImageSize.None);

            using (var xliffFileWriter = new XliffFileWriter(filePath)) {
                xliffFileWriter.WriteStartSection(ActionString.ToString(Name, null, null));
                xliffFileWriter.WriteResourceStrings(Assembly, Name);
                xliffFileWriter.WriteEndSection();

                foreach (var pluginMode in PluginExtensions.GetFlatModes(this)) {
                    xliffFileWriter.WriteStartSection(ActionString.ToString(Name, pluginMode.Name, null));

                    // Group names are collected across the commands and adjustments of one mode,
                    // so each is written once in the @groups group; the list starts empty for
                    // every mode.
                    var groupNames = new List<string>();
                    WriteActionsToLocalize(xliffFileWriter, groupNames, pluginMode, true);
                    WriteActionsToLocalize(xliffFileWriter, groupNames, pluginMode, false);
                    WriteGroupsToLocalize(xliffFileWriter, groupNames);

                    xliffFileWriter.WriteEndSection();
                }
            }

            // Two more files hold the short strings for two image widths; each file is deleted if
            // it ends up with no strings.
            WriteShortStringsToLocalize(extension, PluginImageSize.Width60);
            WriteShortStringsToLocalize(extension, PluginImageSize.Width90);
        }

        private void WriteActionsToLocalize(XliffFileWriter xliffFileWriter, List<string> groupNames, PluginMode pluginMode, bool isCommand) {
            xliffFileWriter.WriteStartGroup(isCommand ? "@commands" : "@adjustments");

            // Only actions marked Localize are written; GetPluginActions keeps profile actions, so
            // those are included.
            var pluginActions = GetPluginActions(pluginMode, isCommand, DeviceType.All).Where(a => a.Localize);
            WritePluginActionsToLocalize(xliffFileWriter, groupNames, pluginActions);

            // Generic actions are added only for a plugin that CommonStrings.IsGenericPlugin
            // accepts, minus the link commands in _genericLinkCommands.
            if (CommonStrings.IsGenericPlugin(this)) {
                var genericActions = GenericActions.GetActions(isCommand).Where(a => a.Localize && !StringExtensions.ContainsNoCase(_genericLinkCommands, a.Name));
                WritePluginActionsToLocalize(xliffFileWriter, groupNames, genericActions);
            }

            if (isCommand) {
                WriteDynamicActionsToLocalize(xliffFileWriter, groupNames, DynamicCommands);
            } else {
                WriteDynamicActionsToLocalize(xliffFileWriter, groupNames, DynamicAdjustments);
            }

            xliffFileWriter.WriteEndGroup();
        }

        private void WritePluginActionsToLocalize(XliffFileWriter xliffFileWriter, List<string> groupNames, IEnumerable<PluginAction> pluginActions) {
            // Each action without parameters gets one string, keyed by plugin and action name, and
            // its group name is collected once.
            var actionsWithoutParameters = pluginActions.Where(action => !action.HasParameter).ToList();
            actionsWithoutParameters.ForEach(action => xliffFileWriter.WriteString(ActionString.ToString(Name, action.Name, null), action.DisplayName, null));
            GenericCollectionExtensions.AddRangeUnique(groupNames, actionsWithoutParameters.Select(action => action.GroupName).Distinct());

            foreach (var action in pluginActions.Where(action => action.HasParameter)) {
                var actionName = action.Name;
                // Reset actions and dynamic folder actions are not written, even though they have
                // parameters.
                if (action.IsResetAction() || PluginActionExtensions.IsDynamicFolderAction(action)) {
                    continue;
                }

                // An action with parameters becomes a group with one string per localizable
                // parameter, keyed by plugin, action and parameter value; when none is
                // localizable, only a warning is logged.
                var parameters = GetActionParameters(actionName, DeviceType.All)?.Where(a => a.Localize).ToList();
                if (parameters == null || parameters.Count == 0) {
                    Tracer.Warning("No parameters found for action '" + actionName + "'");
                    continue;
                }

                xliffFileWriter.WriteStartGroup(ActionString.ToString(Name, actionName, null));
                foreach (var parameter in parameters) {
                    xliffFileWriter.WriteString(ActionString.ToString(Name, actionName, parameter.Value), parameter.DisplayName, null);
                    GenericCollectionExtensions.AddUnique(groupNames, parameter.GroupName);
                }
                xliffFileWriter.WriteEndGroup();
            }
        }

        private void WriteDynamicActionsToLocalize<T>(XliffFileWriter xliffFileWriter, List<string> groupNames, PluginDynamicActions<T> dynamicActions) where T : PluginDynamicAction {
            foreach (T dynamicAction in dynamicActions) {
                // A dynamic action with a fixed display name is written as a single string keyed
                // by its bare Name, not by an action string, and its group name is not collected.
                if (!string.IsNullOrEmpty(dynamicAction.DisplayName)) {
                    xliffFileWriter.WriteString(dynamicAction.Name, dynamicAction.DisplayName, null);
                    continue;
                }

                GenericCollectionExtensions.AddUnique(groupNames, dynamicAction.GroupName);
                xliffFileWriter.WriteStartGroup(ActionString.ToString(Name, dynamicAction.Name, null));

                // Otherwise each parameter gets a string built by GetFixedDisplayName from the
                // parameter value; an action without parameters still gets an empty group.
                if (dynamicAction.TryGetParameters(out var parameters)) {
                    foreach (var parameter in parameters) {
                        var displayName = dynamicAction.GetFixedDisplayName(parameter.Value);
                        xliffFileWriter.WriteString(ActionString.ToString(Name, dynamicAction.Name, parameter.Value), displayName, null);
                    }
                }

                xliffFileWriter.WriteEndGroup();
            }
        }

        private void WriteGroupsToLocalize(XliffFileWriter xliffFileWriter, List<string> groupNames) {
            xliffFileWriter.WriteStartGroup("@groups");
            foreach (var groupName in groupNames) {
                // Each group name is its own source text, keyed under the @groups pseudo action.
                xliffFileWriter.WriteString(ActionString.ToString(Name, "@groups", groupName), groupName, null);
            }
            xliffFileWriter.WriteEndGroup();
        }

        private void WriteShortStringsToLocalize(string extension, PluginImageSize pluginImageSize) {
            var hasStrings = false;
            var filePath = XliffFileWriter.CreateXliffFilePath(extension, Assembly, pluginImageSize);

            using (var xliffFileWriter = new XliffFileWriter(filePath)) {
                xliffFileWriter.WriteStartSection(ActionString.ToString(Name, null, null));
                // The group name is the size name with an @ prefix, lowercased; for example,
                // PluginImageSize.Width60 gives @width60.
                xliffFileWriter.WriteStartGroup(string.Format("@{0}", pluginImageSize).ToLowerInvariant());

                // Only Configuration2 is read. Without it, the file holds just an empty section
                // and group and is deleted below.
                if (Configuration2?.ActionStrings != null) {
                    foreach (var actionString in Configuration2.ActionStrings.AsEnumerable(pluginImageSize)) {
                        xliffFileWriter.WriteString(actionString.Key, actionString.Value.Text, null);
                        hasStrings = true;
                    }
                }

                xliffFileWriter.WriteEndGroup();
                xliffFileWriter.WriteEndSection();
            }

            if (!hasStrings) {
                // Keeps output only for sizes that have strings.
                IoHelpers.DeleteFile(filePath);
            }
        }

        // Action parameters

        public virtual PluginActionParameter[] GetActionParameterValues(string actionName) {
            // Override point for parameter lists. The base has none, so GetActionParameters falls
            // back to generic actions.
            return null;
        }

        public PluginActionParameter[] GetActionParameters(string actionName, DeviceType deviceType = DeviceType.All) {
            // A reset action shares the parameters of its adjustment: the first five characters of
            // the name are dropped, and the lookup repeats for the rest of the name without the
            // device filter.
            if (PluginAction.IsResetAction(actionName)) {
                return GetActionParameters(actionName?.Substring(5), DeviceType.All);
            }

            if (StringExtensions.EqualsNoCase(actionName, CommandFolderActionName)) {
                // The command folder action's parameters are the folders themselves, returned
                // without filtering.
                return CommandFolders.GetPages().ToArray();
            }

            // Source order: dynamic commands, dynamic adjustments, the virtual
            // GetActionParameterValues, then generic actions; the first non-null list is used.
            if (!DynamicCommands.TryGetParameterValues(actionName, out var parameters) && !DynamicAdjustments.TryGetParameterValues(actionName, out parameters)) {
                parameters = GetActionParameterValues(actionName) ?? GenericActions.GetActionParameters(actionName);
            }

            // Null or empty lists become an empty array, so every path of this method returns an
            // array, never null.
            if (ArrayExtensions.IsNullOrEmpty(parameters)) {
                return Array.Empty<PluginActionParameter>();
            }

            // Parameters that the current operating system does not support are always removed.
            // The device filter applies only for a specific device type, so DeviceType.All keeps
            // the parameters of every device.
            var currentOs = Helpers.GetOperatingSystem();
            var filteredParameters = parameters.Where(parameter => parameter.IsOsSupported(currentOs));
            if (deviceType != DeviceType.All) {
                filteredParameters = filteredParameters.Where(parameter => parameter.IsDeviceSupported(deviceType));
            }

            return filteredParameters.ToArray();
        }

        public virtual PluginActionParameter GetActionParameterValue(string actionName, string parameterValue) {
            return null;
        }

        public PluginActionParameter GetActionParameter(string actionName, string parameterValue) {
            // A folder name resolves to the folder page first. After that come the virtual
            // single-value hook, a case-insensitive search of the filtered list, and finally
            // generic actions.
            if (StringExtensions.EqualsNoCase(actionName, CommandFolderActionName) && CommandFolders.TryGetPage(parameterValue, out var commandFolder)) {
                return commandFolder;
            }

            return GetActionParameterValue(actionName, parameterValue)
                   ?? GetActionParameters(actionName, DeviceType.All)?.FirstOrDefault(p => StringExtensions.EqualsNoCase(p.Value, parameterValue))
                   ?? GenericActions.GetActionParameter(actionName, parameterValue);
        }

        public virtual string[] GetActionParameterGroups(string actionName) {
            // Distinct group names, in the order their parameters first appear; a null group name
            // counts as a value too.
            return GetActionParameters(actionName, DeviceType.All)?.Select(v => v.GroupName).Distinct().ToArray();
        }

        public virtual PluginActionParameter[] GetActionParameterValues(string actionName, string groupName) {
            return GetActionParameters(actionName, DeviceType.All)?.Where(v => StringExtensions.EqualsNoCase(v.GroupName, groupName)).ToArray();
        }

        public bool TryGetProfileActionData(string actionName, out PluginProfileActionData profileActionData) {
            // Dynamic commands are asked before dynamic adjustments.
            return DynamicCommands.TryGetProfileActionData(actionName, out profileActionData) || DynamicAdjustments.TryGetProfileActionData(actionName, out profileActionData);
        }

        // Actions

        public PluginAction[] GetActions() {
            // Copies the values, so later registry changes do not affect the returned array.
            return _actions.Values.ToArray();
        }

        public PluginAction[] GetActions(DeviceType deviceType) {
            // Profile actions are excluded here.
            return ApplyDeviceFilter(_actions.Values, deviceType, false).ToArray();
        }

        public bool TryGetAction(string actionName, out PluginAction action) {
            return _actions.TryGetValue(actionName, out action);
        }

        public PluginAction GetAction(string actionName) {
            return TryGetAction(actionName, out var action) ? action : null;
        }

        public bool ShouldActionBeUnassigned(string actionName, string modeName) {
            // Decides whether a saved assignment no longer fits this plugin. Empty names, names of
            // other plugins and the dynamic folder are kept; unknown actions and actions not
            // supported in the mode are dropped. Parameters must agree: when both sides lack one
            // the assignment is kept, when both have one it is kept only if the parameter still
            // resolves, and any mismatch drops it.
            if (string.IsNullOrEmpty(actionName)) {
                return false;
            }

            var actionString = new ActionString(actionName);

            if (!StringExtensions.EqualsNoCase(actionString.PluginName, Name)) {
                return false;
            }

            if (StringExtensions.EqualsNoCase(actionString.ActionName, DynamicFolderActionName)) {
                return false;
            }

            if (!TryGetAction(actionString.ActionName, out var action)) {
                return true;
            }

            if (!action.IsModeSupported(modeName)) {
                return true;
            }

            if (!actionString.HasParameter && !action.HasParameter) {
                return false;
            }

            // For example, a saved parameter "Hall" on an action that takes parameters is dropped
            // once GetActionParameter no longer finds "Hall".
            if (actionString.HasParameter && action.HasParameter) {
                return GetActionParameter(actionString.ActionName, actionString.ActionParameter) == null;
            }

            // Reached when exactly one side has a parameter.
            return true;
        }

        public void AddAction(PluginAction action, bool addLayoutItems) {
            AddActions(new[] { action }, addLayoutItems);
        }

        public void AddActions(IEnumerable<PluginAction> actions, bool addLayoutItems) {
            // Adds each action under its Name through GenericCollectionExtensions.AddRange. Layout
            // items are added only when requested: commands as button items, adjustments as
            // encoder items.
            GenericCollectionExtensions.AddRange(_actions, actions, new Func<PluginAction, string>(a => a.Name));

            if (addLayoutItems) {
                AddLayoutItems(actions, true, DeviceControlType.Button);
                AddLayoutItems(actions, false, DeviceControlType.Encoder);
            }
        }

        /// <summary>
        /// Each matching action becomes a layout item with no default or other controls, added to
        /// every mode and each of its submodes; Modes must already be set, which InternalLoad
        /// ensures.
        /// </summary>
        private void AddLayoutItems(IEnumerable<PluginAction> actions, bool isCommand, DeviceControlType deviceControlType) {
            var layoutItems = new List<PluginModeLayoutItem>();
            foreach (var action in actions) {
                if (action.IsCommand == isCommand) {
                    layoutItems.Add(new PluginModeLayoutItem(action.Name, null, Array.Empty<DeviceControl>(), Array.Empty<DeviceControl>()));
                }
            }

            // Skips the walk over the modes when no action of this kind is present.
            if (layoutItems.Count == 0) {
                return;
            }

            foreach (var mode in Modes) {
                mode.AddLayoutItems(deviceControlType, layoutItems);
                foreach (var subMode in mode.GetSubModes()) {
                    subMode.AddLayoutItems(deviceControlType, layoutItems);
                }
            }
        }

        public void RemoveAction(string actionName) {
            // Unknown names are ignored, so removing an action twice is harmless.
            if (!_actions.ContainsKey(actionName)) {
                return;
            }

            // The layout list is chosen by the action's kind, so the entry must be read before it
            // leaves the registry.
            var deviceControlType = _actions[actionName].IsCommand ? DeviceControlType.Button : DeviceControlType.Encoder;
            foreach (var mode in Modes) {
                mode.RemoveLayoutItem(deviceControlType, actionName);
                foreach (var subMode in mode.GetSubModes()) {
                    subMode.RemoveLayoutItem(deviceControlType, actionName);
                }
            }

            _actions.Remove(actionName);
        }

        // Display names, images and values

        public string GetActionDisplayName(ActionString actionString, PluginImageSize imageSize = PluginImageSize.None) {
            // Returns null for a null action string or an unknown action. Otherwise it tries, in
            // order: the short string for an image size, the action's own name, the dynamic
            // sources, the parameter's display name and the text before a comma.
            if (actionString == null) {
                return null;
            }

            if (imageSize != PluginImageSize.None) {
                // For a sized request, the no-action placeholders render as a single space, and a
                // non-empty short string from Configuration2 wins over every other source.
                if (actionString.IsNoAction() || actionString.IsNoActionReset()) {
                    return " ";
                }

                var shortString = Configuration2?.ActionStrings.GetString(actionString.ActionName, actionString.ActionParameter, imageSize);
                if (!string.IsNullOrEmpty(shortString)) {
                    return shortString;
                }
            }

            var actionName = actionString.ActionName;
            var actionParameter = actionString.ActionParameter;

            if (!TryGetAction(actionName, out var action)) {
                return null;
            }

            // Without a parameter, the action's own name is used, in its reset form for reset
            // actions.
            if (!action.HasParameter || string.IsNullOrEmpty(actionParameter)) {
                return action.IsResetAction() ? action.GetResetDisplayName() : action.DisplayName;
            }

            string actionDisplayName = null;

            // Dynamic sources in order: command folders, button pages, encoder page commands and
            // adjustments, dynamic commands, dynamic adjustment commands, then adjustment names.
            // The first true ends the chain, even when the name it gives is null.
            bool TryGetDynamicDisplayName() {
                return CommandFolders.TryGetCommandDisplayName(actionName, actionParameter, imageSize, out actionDisplayName)
                       || DynamicButtonPages.TryGetCommandDisplayName(actionName, actionParameter, imageSize, out actionDisplayName)
                       || DynamicEncoderPages.TryGetCommandDisplayName(actionName, actionParameter, imageSize, out actionDisplayName)
                       || DynamicEncoderPages.TryGetAdjustmentDisplayName(actionName, actionParameter, imageSize, out actionDisplayName)
                       || DynamicCommands.TryGetCommandDisplayName(actionString, imageSize, out actionDisplayName)
                       || DynamicAdjustments.TryGetCommandDisplayName(actionString, imageSize, out actionDisplayName)
                       || DynamicAdjustments.TryGetAdjustmentDisplayName(actionName, actionParameter, imageSize, out actionDisplayName);
            }

            // The first attempt calls the chain directly. If it finds nothing, the same chain runs
            // again through TryExecuteFunc, whose failed flag reports when the helper could not
            // complete it.
            if (TryGetDynamicDisplayName()) {
                return actionDisplayName;
            }

            // Cleared so that a value left by the first attempt cannot be returned.
            actionDisplayName = null;
            if (TryExecuteFunc(TryGetDynamicDisplayName, out var failed)) {
                return actionDisplayName;
            }

            if (failed) {
                Tracer.Error("Getting display name failed for plugin '" + Name + "' action '" + actionName + "' '" + actionParameter + "'");
            }

            // The parameter's display name is passed through the action's GetFixedDisplayName.
            var parameterDisplayName = GetActionParameter(actionName, actionParameter)?.DisplayName;
            if (!string.IsNullOrEmpty(parameterDisplayName)) {
                return action.GetFixedDisplayName(parameterDisplayName);
            }

            // Last resort for compound parameters: only the text before the first comma is looked
            // up, so "12,blue" resolves through parameter "12"; with no comma the result is null.
            // actionParameter is non-empty here because of the check above.
            var commaIndex = actionParameter.IndexOf(',');
            return commaIndex < 0 ? null : GetActionParameter(actionName, actionParameter.Substring(0, commaIndex))?.DisplayName;
        }

        /// <summary>
        /// When the change affects all parameters, the parameter is dropped from the event, so
        /// listeners receive null together with the flag.
        /// </summary>
        public void OnActionImageChanged(string actionName, string actionParameter, bool affectsAllParameters) {
            var handler = ActionImageChanged;
            if (handler != null) {
                Helpers.BeginInvoke(handler, this, new ActionStateChangedEventArgs(Name, actionName, affectsAllParameters ? null : actionParameter, affectsAllParameters));
            }
        }

        protected void OnActionImageChanged(string actionName, string actionParameter) {
            // The flag is derived from the registry, as DoesAffectAllParameters decides.
            OnActionImageChanged(actionName, actionParameter, DoesAffectAllParameters(actionName, actionParameter));
        }

        protected void OnAdjustmentValueChanged(string actionName, string actionParameter, bool affectsAllParameters) {
            var handler = AdjustmentValueChanged;
            if (handler != null) {
                Helpers.BeginInvoke(handler, this, new ActionStateChangedEventArgs(Name, actionName, actionParameter, affectsAllParameters));
            }
        }

        protected void OnAdjustmentValueChanged(string actionName, string actionParameter) {
            OnAdjustmentValueChanged(actionName, actionParameter, DoesAffectAllParameters(actionName, actionParameter));
        }

        /// <summary>
        /// True only for a registered action that is a profile action or has parameters, and only
        /// when no parameter is given. For example, an action with parameters and a null
        /// actionParameter gives true, the same action with "5" gives false, and an unknown action
        /// gives false.
        /// </summary>
        private bool DoesAffectAllParameters(string actionName, string actionParameter) {
            return _actions.TryGetValue(actionName, out var action) && (action.IsProfileAction || action.HasParameter) && string.IsNullOrEmpty(actionParameter);
        }

        /// <summary>
        /// Override point for images of plain actions; TryGetActionImageProxy asks it last.
        /// </summary>
        protected virtual bool TryGetActionImage(string actionName, string actionParameter, PluginImageSize imageSize, out BitmapImage image) {
            image = null;
            return false;
        }

        public bool TryGetActionImageProxy(ActionString actionString, PluginImageSize imageSize, out BitmapImage image) {
            if (actionString == null) {
                image = null;
                return false;
            }

            BitmapImage data = null;
            var actionName = actionString.ActionName;
            var actionParameter = actionString.ActionParameter;

            // Image sources in order: folder button images, folder command images, button pages,
            // encoder page commands and adjustments, dynamic commands and adjustments, action
            // editor commands and adjustments asked without parameters, then the virtual override.
            // The first true wins.
            bool TryGetImage() {
                return CommandFolders.TryGetButtonImage(actionName, actionParameter, imageSize, out data)
                       || CommandFolders.TryGetCommandImage(actionName, actionParameter, imageSize, out data)
                       || DynamicButtonPages.TryGetCommandImage(actionName, actionParameter, imageSize, out data)
                       || DynamicEncoderPages.TryGetCommandImage(actionName, actionParameter, imageSize, out data)
                       || DynamicEncoderPages.TryGetAdjustmentImage(actionName, actionParameter, imageSize, out data)
                       || DynamicCommands.TryGetCommandImage(actionString, imageSize, out data)
                       || DynamicAdjustments.TryGetCommandImage(actionString, imageSize, out data)
                       || DynamicAdjustments.TryGetAdjustmentImage(actionName, actionParameter, imageSize, out data)
                       || ActionEditorCommands.TryGetCommandImage(actionString.ActionName, (ActionEditorActionParameters)null, imageSize, out data)
                       || ActionEditorAdjustments.TryGetCommandImage(actionString.ActionName, (ActionEditorActionParameters)null, imageSize, out data)
                       || ActionEditorAdjustments.TryGetAdjustmentImage(actionString.ActionName, null, imageSize, out data)
                       || TryGetActionImage(actionName, actionParameter, imageSize, out data);
            }

            // The whole chain runs through TryExecuteFunc, so a failure the helper reports is
            // logged and the method returns false.
            if (TryExecuteFunc(TryGetImage, out var failed)) {
                image = data;
                return true;
            }

            if (failed) {
                Tracer.Error("Getting image failed for plugin '" + Name + "' action '" + actionName + "' '" + actionParameter + "'");
            }

            image = null;
            return false;
        }

        protected virtual bool TryGetActionLibraryImage(string actionName, string actionParameter, out string imageFileName, out string imageLibraryName) {
            imageFileName = null;
            imageLibraryName = null;
            return false;
        }

        public bool TryGetActionLibraryImageProxy(ActionString actionString, out string imageFileName, out string imageLibraryName) {
            string fileNameData = null;
            string libraryNameData = null;

            if (actionString == null) {
                imageFileName = null;
                imageLibraryName = null;
                return false;
            }

            var actionName = actionString.ActionName;
            var actionParameter = actionString.ActionParameter;

            // Same order as the image chain, without the action editor sources.
            bool TryGetLibraryImage() {
                return CommandFolders.TryGetButtonLibraryImage(actionName, actionParameter, out fileNameData, out libraryNameData)
                       || CommandFolders.TryGetCommandLibraryImage(actionName, actionParameter, out fileNameData, out libraryNameData)
                       || DynamicButtonPages.TryGetCommandLibraryImage(actionName, actionParameter, out fileNameData, out libraryNameData)
                       || DynamicEncoderPages.TryGetCommandLibraryImage(actionName, actionParameter, out fileNameData, out libraryNameData)
                       || DynamicEncoderPages.TryGetAdjustmentLibraryImage(actionName, actionParameter, out fileNameData, out libraryNameData)
                       || DynamicCommands.TryGetCommandLibraryImage(actionString, out fileNameData, out libraryNameData)
                       || DynamicAdjustments.TryGetCommandLibraryImage(actionString, out fileNameData, out libraryNameData)
                       || DynamicAdjustments.TryGetAdjustmentLibraryImage(actionName, actionParameter, out fileNameData, out libraryNameData)
                       || TryGetActionLibraryImage(actionName, actionParameter, out fileNameData, out libraryNameData);
            }

            if (TryExecuteFunc(TryGetLibraryImage, out var failed)) {
                imageFileName = fileNameData;
                imageLibraryName = libraryNameData;
                return true;
            }

            if (failed) {
                Tracer.Error("Getting library image failed for plugin '" + Name + "' action '" + actionName + "' '" + actionParameter + "'");
            }

            // When no source answers, the image that Configuration2 holds for the action is used;
            // the result is true only if it names a file.
            var pluginImage = Configuration2?.ActionImages?.GetImage(actionString.ActionName, actionString.ActionParameter);
            imageFileName = pluginImage?.ImageName;
            imageLibraryName = pluginImage?.ImageLibrary;
            return !string.IsNullOrEmpty(imageFileName);
        }

        protected virtual bool TryGetActionDisplayName(string actionName, string actionParameter, PluginImageSize imageSize, out string displayName) {
            displayName = null;
            return false;
        }

        public bool TryGetActionDisplayNameProxy(ActionString actionString, PluginImageSize imageSize, out string displayName) {
            string data = null;

            if (actionString == null) {
                displayName = null;
                return false;
            }

            // Only dynamic commands, dynamic adjustments and the virtual override are asked.
            bool TryGetDisplayName() {
                return DynamicCommands.TryGetCommandDisplayName(actionString, imageSize, out data)
                       || DynamicAdjustments.TryGetCommandDisplayName(actionString, imageSize, out data)
                       || TryGetActionDisplayName(actionString.ActionName, actionString.ActionParameter, imageSize, out data);
            }

            if (TryExecuteFunc(TryGetDisplayName, out var failed)) {
                displayName = data;
                return true;
            }

            if (failed) {
                Tracer.Error(string.Format("Getting action display name failed for plugin '{0}' action '{1}'", Name, actionString));
            }

            // Falls back to Configuration2's string for the size; the result is true only for a
            // non-empty string.
            displayName = Configuration2?.ActionStrings?.GetString(actionString.ActionName, actionString.ActionParameter, imageSize);
            return !string.IsNullOrEmpty(displayName);
        }

        protected virtual bool TryGetAdjustmentValue(string actionName, string actionParameter, out double adjustmentValue, out string adjustmentValueString) {
            adjustmentValue = 0d;
            adjustmentValueString = null;
            return false;
        }

        public bool TryGetAdjustmentValueProxy(string actionName, string actionParameter, out string adjustmentValue) {
            string data = null;

            // Encoder pages answer before dynamic adjustments and the virtual override. The
            // override's numeric value is discarded, and only its text is returned.
            bool TryGetValue() {
                return DynamicEncoderPages.TryGetAdjustmentValue(actionName, actionParameter, out data)
                       || DynamicAdjustments.TryGetAdjustmentValue(actionName, actionParameter, out data)
                       || TryGetAdjustmentValue(actionName, actionParameter, out _, out data);
            }

            if (TryExecuteFunc(TryGetValue, out var failed)) {
                adjustmentValue = data;
                return true;
            }

            if (failed) {
                Tracer.Error("Getting adjustment value failed for plugin '" + Name + "' action '" + actionName + "' '" + actionParameter + "'");
            }

            adjustmentValue = null;
            return false;
        }

        protected BitmapImage GetLibraryImage(string imageName, string imageLibrary, PluginImageSize imageSize) {
            return PluginImages.Instance.GetImage(imageName, imageLibrary, imageSize);
        }

        protected BitmapImage GetLibraryImage(string imageName, string imageLibrary, PluginImageSize imageSize, string languageCode) {
            return PluginImages.Instance.GetImage(imageName, imageLibrary, imageSize, languageCode);
        }

        // Actions per control and mode

        public PluginAction[] GetAvailableActionsForControl(PluginMode pluginMode, DeviceControlType deviceControlType, DeviceControl deviceControl, DeviceType deviceType, bool includeGenericActions = true, bool includeProfileActions = false) {
            // A null mode yields an empty array.
            if (pluginMode == null) {
                return Array.Empty<PluginAction>();
            }

            // The first entry per name wins, so layout actions shadow generic actions of the same
            // name; this dictionary compares names with the default, case-sensitive comparer.
            var pluginActions = new Dictionary<string, PluginAction>();

            void AddPluginAction(PluginAction pluginAction) {
                if (!pluginActions.ContainsKey(pluginAction.Name)) {
                    pluginActions[pluginAction.Name] = pluginAction;
                }
            }

            void AddActionByName(string actionName) {
                // Names that start with @ are skipped without a warning.
                if (StringExtensions.StartsWith(actionName, '@')) {
                    return;
                }

                if (TryGetAction(actionName, out var pluginAction)) {
                    AddPluginAction(pluginAction);
                } else {
                    Tracer.Warning("Unknown control action '" + actionName + "' plugin '" + pluginMode.PluginName + "' mode '" + pluginMode.Name + "'");
                }
            }

            // Controls are compared with ==; a match among the default controls means the other
            // controls are not checked.
            bool AddIfAssignedToControl(DeviceControl[] actionControls, PluginModeLayoutItem layoutItem) {
                foreach (var actionControl in actionControls) {
                    if (actionControl == deviceControl) {
                        AddActionByName(layoutItem.ActionName);
                        return true;
                    }
                }

                return false;
            }

            void AddCommandFolderAction() {
                if (SupportsFolderActions(deviceType)) {
                    AddPluginAction(new PluginAction(true, CommandFolderActionName, "Command Folder", "", "", true, false, (KeyboardShortcut)null, (string)null, DeviceType.All));
                }
            }

            void AddDynamicFolderAction() {
                AddPluginAction(new PluginAction(true, DynamicFolderActionName, "Dynamic Folder", "", "", false, false, (KeyboardShortcut)null, (string)null, DeviceType.None));
            }

            foreach (var layoutItem in pluginMode.GetLayoutItems(deviceControlType)) {
                // Without a control, every layout item of the control type is offered.
                if (deviceControl == null) {
                    AddActionByName(layoutItem.ActionName);
                } else if (!AddIfAssignedToControl(layoutItem.DefaultControls, layoutItem)) {
                    AddIfAssignedToControl(layoutItem.OtherControls, layoutItem);
                }
            }

            var isCommand = deviceControlType == DeviceControlType.Button;

            // Folder actions apply to commands on device types that pass SupportsFolderActions;
            // the command folder is added here only when at least one folder loaded.
            if (isCommand && SupportsFolderActions(deviceType)) {
                if (!CommandFolders.IsEmpty) {
                    AddCommandFolderAction();
                }
                AddDynamicFolderAction();
            }

            if (includeGenericActions) {
                foreach (var genericAction in GenericActions.GetActions().Where(a => a.IsCommand == isCommand)) {
                    AddPluginAction(genericAction);
                }

                // With generic actions, the command folder action is added whenever the device
                // type passes SupportsFolderActions, even with no folders loaded, and the dynamic
                // folder action is added for every command request; entries already present are
                // kept.
                if (isCommand) {
                    AddCommandFolderAction();
                    AddDynamicFolderAction();
                }
            }

            // Drops actions the device does not support and, unless requested, profile actions.
            return ApplyDeviceFilter(pluginActions.Values, deviceType, includeProfileActions).ToArray();
        }

        public PluginAction[] GetPluginActions(PluginMode pluginMode, bool isCommand, DeviceType deviceType) {
            // Works like GetAvailableActionsForControl, but without a control filter or generic
            // actions, and profile actions are kept.
            if (pluginMode == null) {
                return Array.Empty<PluginAction>();
            }

            var pluginActions = new Dictionary<string, PluginAction>();

            void AddPluginAction(PluginAction pluginAction) {
                if (!pluginActions.ContainsKey(pluginAction.Name)) {
                    pluginActions[pluginAction.Name] = pluginAction;
                }
            }

            void AddActionByName(string actionName) {
                if (StringExtensions.StartsWith(actionName, '@')) {
                    return;
                }

                if (TryGetAction(actionName, out var pluginAction)) {
                    AddPluginAction(pluginAction);
                } else {
                    Tracer.Warning("Unknown control action '" + actionName + "' plugin '" + pluginMode.PluginName + "' mode '" + pluginMode.Name + "'");
                }
            }

            var deviceControlType = isCommand ? DeviceControlType.Button : DeviceControlType.Encoder;
            foreach (var layoutItem in pluginMode.GetLayoutItems(deviceControlType)) {
                AddActionByName(layoutItem.ActionName);
            }

            if (isCommand && SupportsFolderActions(deviceType)) {
                if (!CommandFolders.IsEmpty) {
                    AddPluginAction(new PluginAction(true, CommandFolderActionName, "Command Folder", "", "", true, false, (KeyboardShortcut)null, (string)null, DeviceType.All));
                }
                AddPluginAction(new PluginAction(true, DynamicFolderActionName, "Dynamic Folder", "", "", false, false, (KeyboardShortcut)null, (string)null, DeviceType.None));
            }

            return ApplyDeviceFilter(pluginActions.Values, deviceType, true).ToArray();
        }

        private static bool SupportsFolderActions(DeviceType deviceType) {
            // Compares the enum's numeric value read as unsigned: 255 gives false, while 256 and
            // above give true.
            return (uint)deviceType >= 256u;
        }

        private IEnumerable<PluginAction> ApplyDeviceFilter(IEnumerable<PluginAction> pluginActions, DeviceType deviceType, bool includeProfileActions = false) {
            // Deferred: the filter runs when the caller enumerates the result.
            return pluginActions.Where(a => a.IsDeviceSupported(deviceType) && (includeProfileActions || !a.IsProfileAction));
        }

        private bool TryExecuteFunc(Func<bool> func, out bool failed) {
            // The 1000 is the limit handed to the helper. The result is true only when the helper
            // completed the call and the call returned true; & evaluates both operands, but a
            // failed call still yields false.
            failed = !Helpers.TryExecuteFunc(func, 1000, out bool result);
            return !failed & result;
        }

        // Lifecycle

        private void InternalLoad(INativeApi nativeApi, ClientApplication clientApplication) {
            // Order matters: native services and the client application come first, then
            // LoadConfiguration, the default mode, LoadConfiguration2, and last the queues.
            NativeApi = nativeApi;
            NativeMethods = NativeApi.GetNativeMethods();
            NativeGui = NativeApi.GetNativeGui();
            ClientApplication = clientApplication;
            KeyboardApi = new KeyboardApi(NativeMethods);
            Localization = new PluginLocalizationEngine(Assembly);

            LoadConfiguration();

            // If the configuration file did not set Modes, a single "main" mode is used. Later calls
            // iterate Modes without a null check, so this must run before any action is added and
            // before LoadConfiguration2 reads the mode names.
            if (Modes == null) {
                Modes = new[] { new PluginMode(Name, "main", "Main", "", true, (string)null, (PluginMode[])null) };
            }

            LoadConfiguration2();

            // Created last; the queues call back into ProcessCommandQueue and
            // ProcessAdjustmentQueue.
            _commandQueue = new PluginCommandQueue(Name, new Action(ProcessCommandQueue));
            _adjustmentQueue = new PluginAdjustmentQueue(Name, new Action(ProcessAdjustmentQueue));
        }

        public virtual string[] GetProcessNamesToCloseBeforeInstall() {
            // Both defaults ask the client application for its running and supported processes, so
            // ClientApplication must be set.
            return ClientApplication.GetRunningAndSupportedProcessNames();
        }

        public virtual string[] GetProcessNamesToCloseBeforeUninstall() {
            return ClientApplication.GetRunningAndSupportedProcessNames();
        }

        /// <summary>
        /// The install and uninstall hooks report success by default.
        /// </summary>
        public virtual bool Install() {
            return true;
        }

        public virtual bool Uninstall() {
            return true;
        }

        public virtual bool InstallAdmin() {
            return true;
        }

        public virtual bool UninstallAdmin() {
            return true;
        }

        public virtual bool CanLoad() {
            return true;
        }

        public virtual bool TryLoad() {
            // Preferences load first; Load is invoked by name with the plugin as its argument.
            ObjectExtensions.InvokeMethod(PluginPreferences, "Load", new object[] { this });

            // Remote plugins skip all discovery from the assembly; for them, only the preferences
            // and Load run.
            if (!IsRemotePlugin) {
                // Command folders and pages write their own actions into the registry before
                // dynamic and editor actions are discovered.
                CommandFolders.Load(this);
                DynamicButtonPages.Load(this);
                DynamicEncoderPages.Load(this);
                LoadDynamicActions();
                LoadActionEditorActions();
            }

            // The derived Load runs last, after every discovered action is registered; the method
            // returns true unless something throws.
            Load();
            return true;
        }

        public virtual void TryUnload() {
            // The queues are stopped before the actions they dispatch to are removed; InternalLoad
            // must have created them.
            _commandQueue.Stop();
            _adjustmentQueue.Stop();

            if (!IsRemotePlugin) {
                // Teardown runs in the opposite order to TryLoad: editor actions first, pages
                // last, then the derived Unload and finally the preferences.
                UnloadActionEditorActions();
                UnloadDynamicActions(DynamicCommands);
                UnloadDynamicActions(DynamicAdjustments);
                CommandFolders.Unload();
                DynamicButtonPages.Unload();
                DynamicEncoderPages.Unload();
            }

            Unload();
            ObjectExtensions.InvokeMethod(PluginPreferences, "Unload", Array.Empty<object>());
        }

        public virtual void Load() {
        }

        public virtual void Unload() {
        }

        public bool IsRunning() {
            // Both checks need ClientApplication, which InternalLoad sets and Dispose clears.
            return ClientApplication.IsRunning();
        }

        public bool IsActive() {
            return ClientApplication.IsActive();
        }

        public bool IsApplicationInstalled() {
            // Any failure while reading the status counts as not installed.
            return Helpers.TryExecuteSafe(new Func<ClientApplicationStatus>(ClientApplication.GetApplicationStatus), out var status) && status == ClientApplicationStatus.Installed;
        }

        // Modes

        public virtual bool SetCurrentMode(string modeName) {
            // Override point for switching modes; the base refuses every name.
            return false;
        }

        public void AddMode(PluginMode mode) {
            // Throws for a null mode, or for a name that GetMode already finds.
            ObjectExtensions.CheckNullArgument(mode, nameof(mode));

            if (GetMode(mode.Name) != null) {
                throw new ArgumentException("Cannot add '" + mode.Name + "' mode as it already exists", nameof(mode));
            }

            // Modes is replaced by a new array, so an array read earlier keeps its old contents.
            var modes = new List<PluginMode>();
            modes.AddRange(Modes);
            modes.Add(mode);
            Modes = modes.ToArray();
        }

        public void RemoveMode(PluginMode mode) {
            // Removes the first match that List.Remove finds through Equals. A mode that is not
            // present leaves the contents unchanged, although Modes is still a new array.
            var modes = new List<PluginMode>();
            modes.AddRange(Modes);
            modes.Remove(mode);
            Modes = modes.ToArray();
        }

        public bool TryGetMode(string modeName, out PluginMode pluginMode) {
            // Unknown names are traced, not thrown.
            pluginMode = PluginExtensions.ByName(Modes, modeName);
            if (pluginMode == null) {
                Tracer.Trace("Unknown mode '" + modeName + "'");
            }

            return pluginMode != null;
        }

        public PluginMode GetMode(string modeName) {
            return TryGetMode(modeName, out var mode) ? mode : null;
        }

        public PluginMode GetSubMode(string modeName, string subModeName) {
            // Returns null for an unknown mode or submode, and traces it.
            var subMode = GetMode(modeName)?.GetSubMode(subModeName);
            if (subMode == null) {
                Tracer.Trace("Unknown submode '" + subModeName + "' for mode '" + modeName + "'");
            }

            return subMode;
        }

        public bool TryGetModeOrSubMode(string modeOrSubModeName, out PluginMode pluginModeOrSubMode) {
            // Modes are searched in order, each mode before its submodes; the first name match
            // wins.
            foreach (var mode in Modes) {
                if (mode.HasName(modeOrSubModeName)) {
                    pluginModeOrSubMode = mode;
                    return true;
                }

                foreach (var subMode in mode.GetSubModes()) {
                    if (subMode.HasName(modeOrSubModeName)) {
                        pluginModeOrSubMode = subMode;
                        return true;
                    }
                }
            }

            Tracer.Trace("Unknown mode or submode'" + modeOrSubModeName + "'");
            pluginModeOrSubMode = null;
            return false;
        }

        public PluginMode GetModeOrSubMode(string modeOrSubModeName) {
            return TryGetModeOrSubMode(modeOrSubModeName, out var mode) ? mode : null;
        }

        public bool HasName(string name) {
            // False whenever Name is null; otherwise the names are compared case-insensitively.
            return Name != null && StringExtensions.EqualsNoCase(Name, name);
        }

        public bool IsSameAs(Plugin that) {
            // A null plugin is compared through a null name.
            return HasName(that?.Name);
        }

        protected virtual void OnModeChanged(PluginMode newMode, PluginMode newSubMode) {
            // The mode counts as changed only for a new non-null mode. The submode counts as
            // changed when a new submode differs from the current one, or when the current submode
            // is being left.
            var modeChanged = newMode != null && !newMode.IsSameAs(CurrentMode);
            var subModeChanged = (newSubMode != null && !newSubMode.IsSameAs(CurrentSubMode)) || (CurrentSubMode != null && !CurrentSubMode.IsSameAs(newSubMode));

            // Nothing happens when neither has changed.
            if (!(modeChanged | subModeChanged)) {
                return;
            }

            // Both values are taken as given, so a null newMode with a changed submode clears
            // CurrentMode, and because CurrentMode is then null, no event is raised.
            CurrentMode = newMode;
            CurrentSubMode = newSubMode;

            if (CurrentMode != null) {
                if (modeChanged) {
                    Tracer.Trace("New mode '" + newMode.Name + "', submode '" + newSubMode?.Name + "'");
                } else {
                    Tracer.Trace("Mode '" + newMode.Name + "', new submode '" + newSubMode?.Name + "'");
                }

                // Raised synchronously after the properties are updated, so handlers read the new
                // state.
                ModeChanged?.Invoke(this, new PluginModeChangedEventArgs(this, CurrentMode, CurrentSubMode));
            }
        }

        public string GetPluginDataDirectory() {
            // Per-plugin folder named after the plugin under PluginData in the host data
            // directory; for plugin Audio, the last two parts are PluginData and Audio.
            return Path.Combine(Helpers.GetZalbevanDataDirectory(), "PluginData", Name);
        }

        public string[] GetPluginModeNames() {
            // Modes with submodes contribute their submodes, not themselves, and these come first;
            // modes without submodes follow. For example, mode A with submodes a1 and a2 plus mode
            // B without submodes give a1, a2, B.
            var modes = Modes.Where(m => m.HasSubModes).SelectMany(m => m.GetSubModes()).ToList();
            modes.AddRange(Modes.Where(m => !m.HasSubModes));
            return modes.Select(s => s.Name).ToArray();
        }

        public void ExecuteGenericAction(string actionName, string actionParameter, int diff) {
            // The handler is copied before the null check, so an unsubscribe in between cannot
            // leave a null to invoke.
            var handler = ExecuteGenericActionRequest;
            if (handler != null) {
                Helpers.BeginInvoke(handler, this, new ExecuteGenericActionRequestEventArgs(this, actionName, actionParameter, diff));
            }
        }

        /// <summary>
        /// Passed to dynamic actions as their callback for changes to the action list.
        /// </summary>
        protected void PluginActionsChanged(bool commandsModified, bool adjustmentsModified) {
            var handler = PluginActionsChangedRequest;
            if (handler != null) {
                Helpers.BeginInvoke(handler, this, new PluginActionsChangedEventArgs(Name, commandsModified, adjustmentsModified));
            }
        }

        protected virtual void Dispose(bool disposing) {
            // Repeated calls do nothing.
            if (_isDisposed) {
                return;
            }

            if (disposing) {
                // Managed cleanup runs only when called from Dispose(); the client application is
                // disposed and released.
                ClientApplication?.Dispose();
                ClientApplication = null;
            }

            _isDisposed = true;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Partial load failures still return the types that did load; the array from
        /// ReflectionTypeLoadException holds null for the others, which the constructor's
        /// comparison tolerates.
        /// </summary>
        internal static Type[] GetAssemblyTypes(Assembly assembly) {
            try {
                return assembly.GetTypes();
            } catch (ReflectionTypeLoadException e) {
                return e.Types;
            }
        }

        /// <summary>
        /// Bridges action editor actions to this plugin's events. Image and value changes always
        /// affect all parameters of the action, and the listbox and control invalidation events are
        /// raised with this adapter as sender, not the plugin.
        /// </summary>
        private class ActionEditorActionsEvents : IActionEditorActionEvents {
            private readonly Plugin _plugin;

            public ActionEditorActionsEvents(Plugin plugin) {
                _plugin = plugin;
            }

            public void ActionImageChanged(string actionName) {
                _plugin.OnActionImageChanged(actionName, null, true);
            }

            public void AdjustmentValueChanged(string actionName) {
                _plugin.OnAdjustmentValueChanged(actionName, null, true);
            }

            public void ListboxItemsChanged(string actionName, string controlName) {
                _plugin.ActionEditorListboxItemsChanged?.Invoke(this, new PluginActionEditorListboxItemsChangedEventArgs(actionName, controlName));
            }

            public void InvalidateControls(string actionName) {
                _plugin.ActionEditorControlsInvalidated?.Invoke(this, new PluginActionEditorControlsInvalidatedEventArgs(actionName));
            }
        }

        /// <summary>
        /// Name-keyed store of dynamic actions, with the lookups that the plugin's dispatch chains
        /// use; each Try method returns false for an unknown name so that the next collection can
        /// be asked.
        /// </summary>
        public abstract class PluginDynamicActions<T> : IEnumerable where T : PluginDynamicAction {
            private readonly DictionaryNoCase<T> _dynamicActions = new DictionaryNoCase<T>();

            public IEnumerator GetEnumerator() {
                return _dynamicActions.Values.GetEnumerator();
            }

            public void RemoveAllActions() {
                _dynamicActions.Clear();
            }

            public virtual void AddAction(T dynamicAction) {
                _dynamicActions[dynamicAction.Name] = dynamicAction;
            }

            public IEnumerable<T> GetActions() {
                return _dynamicActions.Values;
            }

            public virtual bool TryGetAction(string actionName, out T action) {
                return _dynamicActions.TryGetValue(actionName, out action);
            }

            public bool TryGetParameterValues(string actionName, out PluginActionParameter[] actionParameters) {
                // True only when the action exists and supplies parameters; otherwise the out
                // value is null.
                if (TryGetAction(actionName, out var action) && action.TryGetParameters(out actionParameters)) {
                    return true;
                }

                actionParameters = null;
                return false;
            }

            public bool TryRunCommand(string actionName, string actionParameter) {
                // The reset prefix is removed first, so a reset command reaches the action it
                // belongs to.
                actionName = PluginAction.RemoveResetPrefix(actionName);
                return TryGetAction(actionName, out var action) && action.TryRunCommand(actionParameter);
            }

            public bool TryProcessButtonEvent(string actionName, string actionParameter, DeviceButtonEvent2 deviceButtonEvent) {
                return TryGetAction(actionName, out var action) && action.TryProcessButtonEvent(actionParameter, deviceButtonEvent);
            }

            public bool TryProcessTouchEvent(string actionName, string actionParameter, DeviceTouchEvent deviceTouchEvent) {
                return TryGetAction(actionName, out var action) && action.TryProcessTouchEvent(actionParameter, deviceTouchEvent);
            }

            public bool TryGetCommandDisplayName(ActionString actionString, PluginImageSize imageSize, out string displayName) {
                T action = null;
                if (actionString == null || !TryGetAction(actionString.ActionName, out action)) {
                    displayName = null;
                    return false;
                }

                // Multistate commands are asked first, with the action state. Their answer counts
                // only if it is non-empty; otherwise the stateless lookup runs.
                var multistateCommand = action as PluginMultistateDynamicCommand;
                if (multistateCommand != null && multistateCommand.TryGetCommandDisplayName(actionString.ActionParameter, actionString.ActionState, imageSize, out displayName) && !string.IsNullOrEmpty(displayName)) {
                    return true;
                }

                return action.TryGetCommandDisplayName(actionString.ActionParameter, imageSize, out displayName);
            }

            public bool TryGetCommandLibraryImage(ActionString actionString, out string imageFileName, out string imageLibraryName) {
                T action = null;
                if (actionString != null && TryGetAction(actionString.ActionName, out action)) {
                    return action.TryGetCommandLibraryImage(actionString.ActionParameter, out imageFileName, out imageLibraryName);
                }

                imageFileName = null;
                imageLibraryName = null;
                return false;
            }

            public bool TryGetCommandImage(ActionString actionString, PluginImageSize imageSize, out BitmapImage image) {
                T action = null;
                if (actionString == null || !TryGetAction(actionString.ActionName, out action)) {
                    image = null;
                    return false;
                }

                // Same state-first rule for images: a multistate image counts only when it is
                // non-null.
                var multistateCommand = action as PluginMultistateDynamicCommand;
                if (multistateCommand != null && multistateCommand.TryGetCommandImage(actionString.ActionParameter, actionString.ActionState, imageSize, out image) && image != null) {
                    return true;
                }

                return action.TryGetCommandImage(actionString.ActionParameter, imageSize, out image);
            }

            public bool TryGetProfileActionData(string actionName, out PluginProfileActionData profileActionData) {
                if (TryGetAction(actionName, out var action)) {
                    return action.TryGetProfileActionData(out profileActionData);
                }

                profileActionData = null;
                return false;
            }
        }

        public class PluginDynamicCommands : PluginDynamicActions<PluginDynamicCommand> {
        }

        public class PluginDynamicAdjustments : PluginDynamicActions<PluginDynamicAdjustment> {
            /// <summary>
            /// Maps each reset action name to its adjustment, so a lookup by either name finds the
            /// same object.
            /// </summary>
            private readonly DictionaryNoCase<PluginDynamicAdjustment> _dynamicResetActions = new DictionaryNoCase<PluginDynamicAdjustment>();

            public override void AddAction(PluginDynamicAdjustment dynamicAction) {
                base.AddAction(dynamicAction);
                if (dynamicAction.HasReset) {
                    _dynamicResetActions[dynamicAction.GetResetActionName()] = dynamicAction;
                }
            }

            public override bool TryGetAction(string actionName, out PluginDynamicAdjustment action) {
                return base.TryGetAction(actionName, out action) || _dynamicResetActions.TryGetValue(actionName, out action);
            }

            public bool TryApplyAdjustment(string actionName, string actionParameter, int diff) {
                if (TryGetAction(actionName, out var action)) {
                    // Returns true once the action is found, whatever the adjustment reports, so
                    // the dispatch chain ends here.
                    action.TryApplyAdjustment(actionParameter, diff);
                    return true;
                }

                return false;
            }

            public bool TryProcessEncoderEvent(string actionName, string actionParameter, DeviceEncoderEvent deviceEncoderEvent) {
                return TryGetAction(actionName, out var action) && action.TryProcessEncoderEvent(actionParameter, deviceEncoderEvent);
            }

            public bool TryGetAdjustmentDisplayName(string actionName, string actionParameter, PluginImageSize imageSize, out string displayName) {
                if (TryGetAction(actionName, out var action)) {
                    // True whenever the action is found, even if the name it gives is null;
                    // GetActionDisplayName's chain stops at that point.
                    displayName = action.TryGetAdjustmentDisplayName(actionParameter, imageSize);
                    return true;
                }

                displayName = null;
                return false;
            }

            public bool TryGetAdjustmentLibraryImage(string actionName, string actionParameter, out string imageFileName, out string imageLibraryName) {
                if (TryGetAction(actionName, out var action) && action.TryGetAdjustmentLibraryImage(actionParameter, out imageFileName, out imageLibraryName)) {
                    return true;
                }

                imageFileName = null;
                imageLibraryName = null;
                return false;
            }

            public bool TryGetAdjustmentImage(string actionName, string actionParameter, PluginImageSize imageSize, out BitmapImage image) {
                if (TryGetAction(actionName, out var action) && action.TryGetAdjustmentImage(actionParameter, imageSize, out image)) {
                    return true;
                }

                image = null;
                return false;
            }

            public bool TryGetAdjustmentValue(string actionName, string actionParameter, out string adjustmentValue) {
                if (TryGetAction(actionName, out var action) && action.TryGetAdjustmentValue(actionParameter, out adjustmentValue)) {
                    return true;
                }

                adjustmentValue = null;
                return false;
            }
        }

        public class PluginDynamicButtonPages : PluginDynamicButtonPagesBase<PluginDynamicButtonPage> {
        }

        public abstract class PluginDynamicButtonPagesBase<T> : PluginDynamicPages<T> where T : PluginDynamicPageBase {
        }

        public class PluginDynamicEncoderPages : PluginDynamicPages<PluginDynamicEncoderPage> {
            /// <summary>
            /// Pages are asked in enumeration order, and the first that accepts ends the loop.
            /// </summary>
            public bool TryApplyAdjustment(string actionName, string actionParameter, int diff) {
                foreach (var page in GetPages()) {
                    if (page.TryApplyAdjustment(actionName, actionParameter, diff)) {
                        return true;
                    }
                }

                return false;
            }

            public bool TryGetAdjustmentDisplayName(string actionName, string actionParameter, PluginImageSize imageSize, out string displayName) {
                foreach (var page in GetPages()) {
                    if (page.TryGetAdjustmentDisplayName(actionName, actionParameter, imageSize, out displayName)) {
                        return true;
                    }
                }

                displayName = null;
                return false;
            }

            public bool TryGetAdjustmentImage(string actionName, string actionParameter, PluginImageSize imageSize, out BitmapImage image) {
                foreach (var page in GetPages()) {
                    if (page.TryGetAdjustmentImage(actionName, actionParameter, imageSize, out image)) {
                        return true;
                    }
                }

                image = null;
                return false;
            }

            public bool TryGetAdjustmentLibraryImage(string actionName, string actionParameter, out string imageFileName, out string imageLibraryName) {
                foreach (var page in GetPages()) {
                    if (page.TryGetAdjustmentLibraryImage(actionName, actionParameter, out imageFileName, out imageLibraryName)) {
                        return true;
                    }
                }

                imageFileName = null;
                imageLibraryName = null;
                return false;
            }

            public bool TryGetAdjustmentValue(string actionName, string actionParameter, out string adjustmentValue) {
                foreach (var page in GetPages()) {
                    // The numeric value is discarded; only the text is returned.
                    if (page.TryGetAdjustmentValueProxy(actionName, actionParameter, out double _, out adjustmentValue)) {
                        return true;
                    }
                }

                adjustmentValue = null;
                return false;
            }
        }

        public abstract class PluginDynamicPages<T> where T : PluginDynamicPageBase {
            private readonly DictionaryNoCase<T> _dynamicPages = new DictionaryNoCase<T>();

            /// <summary>
            /// True when no page loaded; the command folder checks in Plugin rely on it.
            /// </summary>
            public bool IsEmpty => _dynamicPages.Count == 0;

            public IEnumerable<T> GetPages() {
                return _dynamicPages.Values;
            }

            public IEnumerable<T> GetVisiblePages(string modeName) {
                // Only pages that are visible and support the mode are returned.
                return _dynamicPages.Values.Where(p => p.IsVisible && p.IsModeSupported(modeName));
            }

            public bool TryGetPage(string pageName, out T page) {
                return _dynamicPages.TryGetValue(pageName, out page);
            }

            public virtual void Load(Plugin plugin) {
                // Unloads and forgets any earlier pages before loading again.
                Unload();

                var baseTypeName = typeof(T).FullName;

                // Only public types are considered here, unlike dynamic actions, where every type
                // of the assembly is scanned.
                foreach (var type in plugin.Assembly.GetExportedTypes()) {
                    if (!type.IsClass || type.IsAbstract || type.IsInterface || !TypeExtensions.IsInheritedFrom(type, baseTypeName)) {
                        continue;
                    }

                    try {
                        Tracer.Trace("(" + GetType().Name + ") Dynamic page found: '" + type.FullName + "'");

                        var page = TypeExtensions.CreateInstance(type, Array.Empty<object>()) as T;
                        if (page == null) {
                            continue;
                        }

                        // Init runs before Load, so the page has its plugin and native API.
                        page.Init(plugin, plugin.NativeApi);

                        if (!Helpers.TryExecuteBooleanFunc(new Func<bool>(page.Load), ActionEditorActionLoadAndUnloadTimeout)) {
                            continue;
                        }

                        // The page is stored by name. Its command, and for an encoder page also
                        // its adjustment, is written straight into the plugin registry with
                        // DeviceType.None and without layout items. Add throws on a duplicate key,
                        // and the catch below logs it and moves on to the next type.
                        _dynamicPages.Add(page.Name, page);
                        plugin._actions.Add(page.CommandName, new PluginAction(true, page.CommandName, page.CommandName, "", "", true, false, (KeyboardShortcut)null, (string)null, DeviceType.None));

                        if (page is PluginDynamicEncoderPage encoderPage) {
                            plugin._actions.Add(encoderPage.AdjustmentName, new PluginAction(false, encoderPage.AdjustmentName, encoderPage.AdjustmentName, "", "", true, false, (KeyboardShortcut)null, (string)null, DeviceType.None));
                        }
                    } catch (Exception e) {
                        Tracer.Warning(e, "Cannot add dynamic page '" + type.Name + "'");
                    }
                }
            }

            public virtual void Unload() {
                foreach (var pair in _dynamicPages) {
                    // Each page's Unload runs under the shared limit, then the store is emptied.
                    Helpers.TryExecuteBooleanFunc(new Func<bool>(pair.Value.Unload), ActionEditorActionLoadAndUnloadTimeout);
                }

                _dynamicPages.Clear();
            }

            public bool TryRunCommand(string actionName, string actionParameter) {
                // The first page that runs the command ends the search.
                foreach (var page in GetPages()) {
                    if (page.TryRunCommand(actionName, actionParameter)) {
                        return true;
                    }
                }

                return false;
            }

            public bool TryGetCommandDisplayName(string actionName, string actionParameter, PluginImageSize imageSize, out string displayName) {
                foreach (var page in GetPages()) {
                    if (page.TryGetCommandDisplayName(actionName, actionParameter, imageSize, out displayName)) {
                        return true;
                    }
                }

                displayName = null;
                return false;
            }

            public bool TryGetCommandImage(string actionName, string actionParameter, PluginImageSize imageSize, out BitmapImage image) {
                foreach (var page in GetPages()) {
                    if (page.TryGetCommandImage(actionName, actionParameter, imageSize, out image)) {
                        return true;
                    }
                }

                image = null;
                return false;
            }

            public bool TryGetCommandLibraryImage(string actionName, string actionParameter, out string imageFileName, out string imageLibraryName) {
                foreach (var page in GetPages()) {
                    if (page.TryGetCommandLibraryImage(actionName, actionParameter, out imageFileName, out imageLibraryName)) {
                        return true;
                    }
                }

                imageFileName = null;
                imageLibraryName = null;
                return false;
            }
        }

        public class PluginCommandFolders : PluginDynamicPages<PluginCommandFolder> {
            public override void Load(Plugin plugin) {
                base.Load(plugin);

                if (!IsEmpty) {
                    // The command folder action is registered only when at least one folder
                    // loaded.
                    // Set, not added: it stays in _actions when the plugin is unloaded and loaded
                    // again.
                    plugin._actions[CommandFolderActionName] = new PluginAction(true, CommandFolderActionName, "Command Folder", "", "", true, false, (KeyboardShortcut)null, (string)null, DeviceType.None);
                }
            }

            public bool TryGetButtonImage(string actionName, string actionParameter, PluginImageSize imageSize, out BitmapImage image) {
                // Only the command folder action has folder button images. The folder is chosen by
                // a case-insensitive match of its Name against the action parameter, and a folder
                // without an image lets the search continue.
                if (StringExtensions.EqualsNoCase(actionName, CommandFolderActionName)) {
                    foreach (var commandFolder in GetPages()) {
                        if (StringExtensions.EqualsNoCase(commandFolder.Name, actionParameter) && commandFolder.TryGetButtonImage(imageSize, out image)) {
                            return true;
                        }
                    }
                }

                image = null;
                return false;
            }

            public bool TryGetButtonLibraryImage(string actionName, string actionParameter, out string imageFileName, out string imageLibraryName) {
                if (StringExtensions.EqualsNoCase(actionName, CommandFolderActionName)) {
                    foreach (var commandFolder in GetPages()) {
                        if (StringExtensions.EqualsNoCase(commandFolder.Name, actionParameter) && commandFolder.TryGetButtonLibraryImage(out imageFileName, out imageLibraryName)) {
                            return true;
                        }
                    }
                }

                imageFileName = null;
                imageLibraryName = null;
                return false;
            }
        }
    }
}
