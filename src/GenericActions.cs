/*
 * Holds the fixed catalogue of generic actions and the parameter lists some of them offer.
 * GetActions builds the catalogue once from GetAllActions under a lock and caches it. Every lookup
 * (GetAction, ByName, GetActionNames, the isCommand filter) reads that one cached array.
 * GetActionParameters finds an action through ByName, then builds and caches its parameters under
 * the same lock. The application-activation parameters come from the delegate passed to Init, so
 * Init should run before they are first requested. The two TrySplit methods read workspace and
 * page parameters whose parts SplitCsv separates at '|'.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalbevan
{
    

    public static class GenericActions
    {
        public static readonly String PluginName = CommonStrings.GenericPluginName;
        /// <summary>
        /// Super group names passed to the PluginAction constructors below; GetActionParameters
        /// copies an action's super group onto each of its parameters.
        /// </summary>
        public static readonly String DesktopSuperGroupName = "@desktop";
        public static readonly String NavigationSuperGroupName = "@navigation";
        public static readonly String MacroSuperGroupName = "@macro";
        public static readonly String MidiSuperGroupName = "@midi";

        


        /// <summary>
        /// Per-action parameter arrays, keyed by the name the caller passed, with case ignored.
        /// This same instance is the lock object for both this cache and the lazy build of
        /// _actions, in GetActions and GetActionParameters.
        /// </summary>
        private static readonly Dictionary<String, PluginActionParameter[]> _actionParameters = new Dictionary<String, PluginActionParameter[]>(StringComparer.OrdinalIgnoreCase); 

        private static Func<IEnumerable<PluginInfo>> _getActivatablePluginsAction;
        /// <summary>
        /// Null until the first GetActions call. After that it holds the array built by
        /// GetAllActions, and the same instance is returned from then on.
        /// </summary>
        private static PluginAction[] _actions;



        public static void Init(Func<IEnumerable<PluginInfo>> getActivatablePluginsAction)
        {
            _getActivatablePluginsAction = getActivatablePluginsAction;
        }

        /// <summary>
        /// Linear search over the cached catalogue. It returns the first match in catalogue order,
        /// or null when no name matches.
        /// </summary>
        public static PluginAction GetAction(String actionName)
        {
            return GetActions().FirstOrDefault(a => a.Name.EqualsNoCase(actionName));
        }

        public static PluginAction[] GetActions()
        {
            // The lock makes the first build happen once. Without it, concurrent first callers
            // could each build an array and receive different instances.
            lock (_actionParameters)
            {
                if (_actions == null)
                {
                    _actions = GetAllActions();
                }
                return _actions;
            }
        }

        /// <summary>
        /// Deferred LINQ query: the filter runs when the result is enumerated, over the cached
        /// array, and no lock is held at that point.
        /// </summary>
        public static IEnumerable<PluginAction> GetActions(Boolean isCommand)
        {
            return GetActions().Where(a => a.IsCommand == isCommand);
        }
        /// <summary>
        /// Builds the catalogue in a fixed order, one brace block per device scope. Each block
        /// declares its own deviceType, so every action added in that block carries that value.
        /// Lookups match on the names given here, and this order is the order that GetActions and
        /// GetActionNames report.
        /// </summary>
        private static PluginAction[] GetAllActions()
        {
            List<PluginAction> actions = new List<PluginAction>();

            // Each mouse subgroup joins "Mouse" with the shared separator and a suffix, so all
            // five mouse groups share the same "Mouse" prefix before the separator.
            String mouseClicksGroupName = "Mouse" + CommonStrings.SubgroupSeparator + "Clicks";
            String doubleClicksGroupName = "Mouse" + CommonStrings.SubgroupSeparator + "Double Clicks";
            String mouseDragsGroupName = "Mouse" + CommonStrings.SubgroupSeparator + "Drags";
            String mouseMovementsGroupName = "Mouse" + CommonStrings.SubgroupSeparator + "Movement";
            String mouseWheelGroupName = "Mouse" + CommonStrings.SubgroupSeparator + "Wheel";

            {
                DeviceType deviceType = DeviceType.All;

                // Common
                actions.Add(new PluginAction(true, "@ActivateZalbevanConfiguration", "Activate: Zalbevan", "", "Device Navigation", false, false, null, DesktopSuperGroupName, deviceType));
                // The result of the chained MakeProfileAction call is what gets added. Four
                // actions in the catalogue take this path: "execute" here, "text" for @TypeText
                // and @EmptyGroupNameCommand, and "midi" for @MidiMessage.
                actions.Add(new PluginAction(true, "@ExecuteApplication", "Start application", "", "General", false, false, null, DesktopSuperGroupName, deviceType)
                            .MakeProfileAction("execute"));
                actions.Add(new PluginAction(true, "@TypeText", "Type text", "", "General", false, false, null, DesktopSuperGroupName, deviceType)
                            .MakeProfileAction("text"));
                actions.Add(new PluginAction(false, "@MouseMoveHorizontal", "Mouse Move: Horizontal", "", mouseMovementsGroupName, false, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(false, "@MouseMoveVertical", "Mouse Move: Vertical", "", mouseMovementsGroupName, false, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(false, "@MouseDragAndDropHorizontally", "Mouse Drag: Horizontal (Left)", "", mouseDragsGroupName, true, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(false, "@MouseDragAndDropVertically", "Mouse Drag: Vertical (Left)", "", mouseDragsGroupName, true, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(false, "@MouseDragAndDropHorizontallyRight", "Mouse Drag: Horizontal (Right)", "", mouseDragsGroupName, true, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(false, "@MouseDragAndDropVerticallyRight", "Mouse Drag: Vertical (Right)", "", mouseDragsGroupName, true, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(false, "@MouseDragAndDropHorizontallyMiddle", "Mouse Drag: Horizontal (Middle)", "", mouseDragsGroupName, true, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(false, "@MouseDragAndDropVerticallyMiddle", "Mouse Drag: Vertical (Middle)", "", mouseDragsGroupName, true, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@MouseClick", "Mouse Click (Left)", "", mouseClicksGroupName, true, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@MouseClickRight", "Mouse Click (Right)", "", mouseClicksGroupName, true, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@MouseClickMiddle", "Mouse Click (Middle)", "", mouseClicksGroupName, true, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@MouseDoubleClick", "Mouse Double Click (Left)", "", doubleClicksGroupName, true, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@MouseDoubleClickRight", "Mouse Double Click (Right)", "", doubleClicksGroupName, true, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@MouseDoubleClickMiddle", "Mouse Double Click (Middle)", "", doubleClicksGroupName, true, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(false, "@MouseWheel", "Mouse Wheel: Vertical", "", mouseWheelGroupName, true, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(false, "@MouseHorizontalWheel", "Mouse Wheel: Horizontal", "", mouseWheelGroupName, true, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@ChangeProfile", "Change Profile", "", "General", true, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@Macro", "Macro command", "", "General", true, false, null, MacroSuperGroupName, deviceType));
                actions.Add(new PluginAction(false, "@MacroAdjustment", "Macro adjustment", "", "General", true, false, null, MacroSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@ProfileAction", "Profile action", "", "General", true, false, null, MacroSuperGroupName, deviceType));
            }

            {
                DeviceType deviceType = DeviceType.ZalbevanOriginalFamily;

                // Zalbevan 1.0 - specific
                actions.Add(new PluginAction(true, "@ToggleKeyboardMode", "Toggle: Keyboard mode", "", "General", false, false, null, DesktopSuperGroupName, deviceType));
            }


            {
                DeviceType deviceType = DeviceType.ZalbevanCtFamily;

                // common per device group
                actions.Add(new PluginAction(true, "@GoBack", "Go Back", "", "Previous & Next - actions", false, false, null, NavigationSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@NextTouchPage", "Next Touch Page", "", "Previous & Next - actions", false, false, null, NavigationSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@PreviousTouchPage", "Previous Touch Page", "", "Previous & Next - actions", false, false, null, NavigationSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@RotateDisplay", "Rotate Display", "", "Device Display Rotation", true, false, null, NavigationSuperGroupName, deviceType));
                // SetWidget(true) is chained the same way, and its result is the instance stored.
                actions.Add(new PluginAction(true, "@ButtonClock", "Clock", "", "Date And Time", false, false, null, DesktopSuperGroupName, deviceType)
                            .SetWidget(true));

                actions.Add(new PluginAction(false, "@DeviceBacklightLevel", "Device Backlight", "Control the brightness of the touch button screen",
                                             "Device Appearance", false, true, null, NavigationSuperGroupName, deviceType));
                // The reset command's name is derived from the adjustment's name by
                // GetResetActionName, which ties the pair together by name. Each reset is added
                // directly after its adjustment.
                actions.Add(new PluginAction(true, PluginAction.GetResetActionName("@DeviceBacklightLevel"), "Reset Device Backlight", "Reset the backlight brightness to default",
                                             "Device Appearance", false, false, null, NavigationSuperGroupName, deviceType));

                actions.Add(new PluginAction(false, "@LedBrightnessLevel", "LED Brightness", "Control the brightness of the buttons with LEDs", 
                                             "Device Appearance", false, true, null, NavigationSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, PluginAction.GetResetActionName("@LedBrightnessLevel"), "Reset LED Brightness", "Reset the Button LED brightness to default", 
                                             "Device Appearance", false, false, null, NavigationSuperGroupName, deviceType));
            }

            {
                // The flags are combined with a bitwise OR, so these two dial actions carry both
                // the ZalbevanCT and the ZalbevanLiveFamily values.
                DeviceType deviceType = DeviceType.ZalbevanCT | DeviceType.ZalbevanLiveFamily;

                // dial
                actions.Add(new PluginAction(true, "@NextEncoderPage", "Next Dial Page", "", "Previous & Next - actions", false, false, null, NavigationSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@PreviousEncoderPage", "Previous Dial Page", "", "Previous & Next - actions", false, false, null, NavigationSuperGroupName, deviceType));
            }

            {
                DeviceType deviceType = DeviceType.Zalbevan20;

                // wheel
                actions.Add(new PluginAction(true, "@NextWheelPage", "Next Wheel Page", "", "Previous & Next - actions", false, false, null, NavigationSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@PreviousWheelPage", "Previous Wheel Page", "", "Previous & Next - actions", false, false, null, NavigationSuperGroupName, deviceType));
            }

            {
                // The scope is chosen when the catalogue is built: DeviceType.Plugin if
                // Helpers.IsInternalVersion is true, otherwise DeviceType.None. Because the array
                // is cached, this choice is made once per process.
                DeviceType deviceType = Helpers.IsInternalVersion ? DeviceType.Plugin : DeviceType.None;

                // Lock
                actions.Add(new PluginAction(true, "@LockCurrentApplication", "Lock/Unlock Profile", "", "Lock Profile", false, false, null, DesktopSuperGroupName, deviceType));
            }

            {
                // Every action from here to the end of the method carries DeviceType.None.
                DeviceType deviceType = DeviceType.None;

                // Empty action.
                actions.Add(new PluginAction(true, "@None", "No action (empty)", "", "General", false, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(false, "@None2", "No action (empty)", "", "General", false, true, null, DesktopSuperGroupName, deviceType));

                // Desktop Software
                actions.Add(new PluginAction(true, "@ActivateAnyClientApplication", "Activate application", "", "Activate", true, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@ActivateClientApplication", "Activate: Last used editing software", "", "Activate", false, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@ActivateSystem", "Activate system", "", "Activate", false, false, null, DesktopSuperGroupName, deviceType));

                // User value controls
                actions.Add(new PluginAction(true, "@UserMacro", "User command", "", "General", true, false, null, MacroSuperGroupName, deviceType));
                actions.Add(new PluginAction(false, "@UserMacroAdjustment", "User adjustment", "", "General", true, false, null, MacroSuperGroupName, deviceType));

                actions.Add(new PluginAction(true, "@ChangeWorkspace", "Change Workspace", "", "Device Navigation", true, false, null, NavigationSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@ChangeMode", "Change Mode", "", "General", true, false, null, DesktopSuperGroupName, deviceType));

                actions.Add(new PluginAction(true, "@ChangeTouchPage", "Change Touch Page", "", "Device Navigation", true, false, null, NavigationSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@ChangeEncoderPage", "Change Dial Page", "", "Device Navigation", true, false, null, NavigationSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@ChangeWheelPage", "Change Wheel Page", "", "Device Navigation", true, false, null, NavigationSuperGroupName, deviceType));

                // Lock
                actions.Add(new PluginAction(true, "@UnlockApplication", "Unlock Profile", "", "Lock Profile", false, false, null, DesktopSuperGroupName, deviceType));

                // Pages
                actions.Add(new PluginAction(true, "@DynamicButtonPage", "Dynamic Page", "", "General", true, false, null, DesktopSuperGroupName, deviceType));

                // MIDI
                actions.Add(new PluginAction(true, "@MidiMessage", "MIDI Message", "", "General", false, false, null, DesktopSuperGroupName, deviceType)
                            .MakeProfileAction("midi"));
                actions.Add(new PluginAction(true, "@MidiNotePlay", "MIDI Play Note", "Create a MIDI note action for playing", "General", false, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@MidiNoteToggle", "MIDI Toggle Note", "Create a MIDI note action for control purposes", "General", false, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@MidiCCSet", "MIDI Set CC Value", "Create a MIDI Control Change message action", "General", false, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(false, "@MidiCCAdjust", "MIDI Adjust CC Value", "", "General", false, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@MidiCCIncrement", "MIDI Increment CC Value", "", "General", false, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@MidiCCDecrement", "MIDI Decrement CC Value", "", "General", false, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@MidiCCToggle", "MIDI Toggle CC Value", "Create a MIDI Control Change message with two notes", "General", false, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@MidiProgramChange", "MIDI Program Change", "Create a MIDI Program Change action", "General", false, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@MidiProgramIncrement", "MIDI Increment Program", "", "General", false, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@MidiProgramDecrement", "MIDI Decrement Program", "", "General", false, false, null, DesktopSuperGroupName, deviceType));

                // Delay
                actions.Add(new PluginAction(true, "@Sleep", "Delay", "Add delay between actions", "Delay", true, false, null, DesktopSuperGroupName, deviceType));

                actions.Add(new PluginAction(true, "@DynamicFolderGoUp", "Go Up One Level", "", "Dynamic Folder", false, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@AdjustmentAsCommand", "Adjustment As Command", "", "Dynamic Folder", false, false, null, DesktopSuperGroupName, deviceType));

                // The display text comes from CommonStrings.EmptyGroupDisplayName rather than a
                // literal. IsEmptyGroupNameCommand tests for a prefix that contains this action's
                // name.
                actions.Add(new PluginAction(true, "@EmptyGroupNameCommand", CommonStrings.EmptyGroupDisplayName, "", "General", false, false, null, DesktopSuperGroupName, deviceType)
                            .MakeProfileAction("text"));

                actions.Add(new PluginAction(true, "@FirstTouchPage", "First Touch Page", "", "Device Navigation", false, false, null, NavigationSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@LastTouchPage", "Last Touch Page", "", "Device Navigation", false, false, null, NavigationSuperGroupName, deviceType));

                actions.Add(new PluginAction(false, "@HorizontalArrows", "Arrow Move: Horizontal", "", "Keyboard", true, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(false, "@VerticalArrows", "Arrow Move: Vertical", "", "Keyboard", true, false, null, DesktopSuperGroupName, deviceType));

                actions.Add(new PluginAction(true, "@Link", "Link action", "", "Links", true, false, null, DesktopSuperGroupName, deviceType));

                actions.Add(new PluginAction(true, "@LockPlugin", "Lock Plugin", "", "Lock Plugin", true, false, null, DesktopSuperGroupName, deviceType));
                actions.Add(new PluginAction(true, "@UnlockPlugin", "Unlock Plugin", "", "Lock Plugin", false, false, null, DesktopSuperGroupName, deviceType));
            }

            // GetActions caches this array, so the catalogue list is built at most once.
            return actions.ToArray();
        }

        /// <summary>
        /// Names of the matching actions, in catalogue order.
        /// </summary>
        public static String[] GetActionNames(Boolean isCommand)
        {
            return GetActions(isCommand).Select(a => a.Name).ToArray();
        }

        /// <summary>
        /// Matches with HasName, whereas GetAction compares Name. Calling GetActions first
        /// guarantees that _actions is built before it is read on the next line.
        /// GetActionParameters resolves names through this method.
        /// </summary>
        public static PluginAction ByName(String name)
        {
            PluginAction[] actions = GetActions();
            PluginAction action = _actions?.FirstOrDefault(a => a.HasName(name));
            return action;
        }

        /// <summary>
        /// Extension method on the action name. It returns true only for the three page-changing
        /// actions: touch, dial and wheel.
        /// </summary>
        public static Boolean IsChangePageAction(this String actionName) => 
            actionName.EqualsNoCase("@ChangeTouchPage") || 
            actionName.EqualsNoCase("@ChangeEncoderPage") || 
            actionName.EqualsNoCase("@ChangeWheelPage");

        /// <summary>
        /// Tests for a prefix rather than equality, so a longer action string that carries more
        /// text after the trailing separator still matches.
        /// </summary>
        public static Boolean IsEmptyGroupNameCommand(String actionName) => actionName.StartsWithNoCase("$@Generic___@EmptyGroupNameCommand___");

        /// <summary>
        /// Returns null for an unknown name, or when the activatable plugin list cannot be
        /// obtained. Neither case is cached, so a later call tries again. In every other case the
        /// result is cached, including the empty array that actions without parameters produce.
        /// </summary>
        public static PluginActionParameter[] GetActionParameters(String actionName)
        {
            lock (_actionParameters)
            {
                // ByName and the parameter cache are case-insensitive, so the switch below goes by
                // the catalogue's own name: every casing gets the same parameters.
                PluginAction action = ByName(actionName);
                // Unknown names return before the cache is checked, so they never create a cache
                // entry.
                if (action == null)
                {
                    Tracer.Warning($"Unknown generic action: '{actionName}'");
                    return null;
                }

                // Cache hit: returns the same array instance that was stored on the first
                // successful call.
                if (_actionParameters.ContainsKey(actionName))
                {
                    return _actionParameters[actionName];
                }

                List<PluginActionParameter> parameters = new List<PluginActionParameter>();

                switch (action.Name)
                {
                    // One parameter per activatable plugin, with plugin.Name as the value and
                    // "Activate " plus its display name as the text. The list is a snapshot from
                    // the first successful call. Because the result is cached, plugins that become
                    // activatable later do not appear.
                    case "@ActivateAnyClientApplication":
                        {
                            IEnumerable<PluginInfo> plugins = _getActivatablePluginsAction?.Invoke();
                            // Returning here skips the store into _actionParameters below, so the
                            // next request calls the delegate again.
                            if (plugins == null)
                            {
                                Tracer.Warning("Cannot get activatable plugins");
                                return null;
                            }

                            foreach (PluginInfo plugin in plugins)
                            {
                                AddParameter(plugin.Name, "Activate " + plugin.DisplayName);
                            }
                        }
                        break;

                    // The value strings are what the action receives. Going by their texts, -1
                    // rotates stepwise, 0 resets, and 1 to 3 are fixed quarter turns. These are
                    // the only parameters with a description.
                    case "@RotateDisplay":
                        AddParameter("-1", "Rotate Display", "Rotate the touch display of the device by 90 degrees at a time");
                        AddParameter("0", "Reset Display Rotation", "Reset the display rotation to default");
                        AddParameter("1", "Turn Display 90°", "Turn the device display by 90 degrees");
                        AddParameter("2", "Turn Display 180°", "Turn the device display by 180 degrees");
                        AddParameter("3", "Turn Display 270°", "Turn the device display by 270 degrees");

                        break;

                    // Each listed action gets a plain variant (empty value, no suffix) plus one
                    // variant per modifier key. For example, @MouseClick with "ShiftLeft" is shown
                    // as "Mouse Click (Left) + Shift". Windows gets four variants. Other systems
                    // get five: they add "WindowsLeft" shown as Cmd, and AltLeft is shown as Opt.
                    case "@MouseClick":
                    case "@MouseClickRight":
                    case "@MouseClickMiddle":
                    case "@MouseDoubleClick":
                    case "@MouseDoubleClickRight":
                    case "@MouseDoubleClickMiddle":
                    case "@MouseDragAndDropHorizontally":
                    case "@MouseDragAndDropVertically":
                    case "@MouseDragAndDropHorizontallyRight":
                    case "@MouseDragAndDropVerticallyRight":
                    case "@MouseDragAndDropHorizontallyMiddle":
                    case "@MouseDragAndDropVerticallyMiddle":
                    case "@MouseWheel":
                    case "@MouseHorizontalWheel":
                    case "@HorizontalArrows":
                    case "@VerticalArrows":
                        AddModifierParameter("", "");
                        AddModifierParameter("ShiftLeft", " + Shift");
                        if (Helpers.IsWindows())
                        {
                            AddModifierParameter("ControlLeft", " + Ctrl");
                            AddModifierParameter("AltLeft", " + Alt");
                        }
                        else
                        {
                            AddModifierParameter("ControlLeft", " + Ctrl");
                            AddModifierParameter("AltLeft", " + Opt");
                            AddModifierParameter("WindowsLeft", " + Cmd");
                        }
                        break;

                    // Values are milliseconds as strings. AddValueParameter wraps the label in
                    // parentheses, so "500" shows as "Delay (500 ms)" and "5000" as "Delay (5 s)".
                    case "@Sleep":
                        AddValueParameter("50", "50 ms");
                        AddValueParameter("100", "100 ms");
                        AddValueParameter("500", "500 ms");
                        AddValueParameter("1000", "1 s");
                        AddValueParameter("5000", "5 s");
                        break;

                    // These fall through to the cached empty array.
                    case "@Macro":
                    case "@MacroAdjustment":
                    case "@UserMacro":
                    case "@UserMacroAdjustment":
                    case "@Link":
                        // parameters not needed
                        break;

                    // Catalogue actions that are not listed above, such as @GoBack, land here. The
                    // warning is logged and an empty array is still cached, so the warning appears
                    // only on the first request for that name.
                    default:
                        Tracer.Warning($"Unsupported generic action: '{action.Name}'");
                        break;
                }

                // Builds the display text as "<action display name> (<label>)".
                void AddValueParameter(String value, String displayName)
                {
                    AddParameter(value, action.DisplayName + " (" + displayName + ")");
                }

                // The suffix is appended directly, so it carries its own leading space. An empty
                // suffix leaves the action's display name unchanged.
                void AddModifierParameter(String parameterName, String parameterDisplayName)
                {
                    AddParameter(parameterName, action.DisplayName + parameterDisplayName);
                }

                // Local functions declared after the switch can still be called from it; they
                // capture action and parameters. Each parameter copies the action's group and
                // super group, so it sits under the same grouping as its action. Description stays
                // null unless one is passed.
                void AddParameter(String value, String displayName, String description = null)
                {
                    PluginActionParameter parameter = new PluginActionParameter(value, displayName, action.GroupName, action.SuperGroupName);
                    parameter.Description = description;
                    parameters.Add(parameter);
                }

                // Reached only when no early return happened. The array is stored under the
                // caller's name, so later lookups in any casing hit this entry.
                PluginActionParameter[] actionParameters = parameters.ToArray();
                _actionParameters[actionName] = actionParameters;
                return actionParameters;
            }
        }

        public static PluginActionParameter GetActionParameter(String actionName, String parameterValue)
        {
            PluginActionParameter[] parameters = GetActionParameters(actionName);
            PluginActionParameter parameter = parameters?.FirstOrDefault(p => p.Value.EqualsNoCase(parameterValue));
            return parameter;
        }
        /// <summary>
        /// Requires exactly two parts from SplitCsv with '|': mode, then workspace. For example,
        /// parts ["Edit", "Main"] give modeName "Edit" and workspaceName "Main". A null parameter,
        /// or any other part count, logs a warning, sets both outputs to null and returns false.
        /// </summary>
        public static Boolean TrySplitWorkspaceChangeParameter(String actionParameter, out String modeName, out String workspaceName)
        {
            String[] parts = actionParameter?.SplitCsv('|');
            if (parts == null || parts.Length != 2)
            {
                Tracer.Warning($"Invalid workspace parameter '{actionParameter}'");

                modeName = null;
                workspaceName = null;
                return false;
            }
            else
            {
                modeName = parts[0];
                workspaceName = parts[1];
                return true;
            }
        }
        /// <summary>
        /// Accepts two parts (mode and page, with the workspace taken from defaultWorkspaceName) or
        /// three parts (mode, workspace and page). For example, ["Edit", "P2"] with the default
        /// "Main" gives Edit, Main and P2, while ["Edit", "Mix", "P2"] gives Edit, Mix and P2.
        /// </summary>
        public static Boolean TrySplitPageChangeParameter(String actionParameter, String defaultWorkspaceName, out String modeName, out String workspaceName, out String pageName)
        {
            String[] parts = actionParameter?.SplitCsv('|');
            // parts?.Length is a nullable int, so a null parameter equals neither 2 nor 3 and
            // reaches the warning branch.
            if (parts?.Length == 2)
            {
                modeName = parts[0];
                workspaceName = defaultWorkspaceName;
                pageName = parts[1];
                return true;
            }
            else if (parts?.Length == 3)
            {
                modeName = parts[0];
                workspaceName = parts[1];
                pageName = parts[2];
                return true;
            }
            else
            {
                // Every out value is set to null before returning false, because C# requires each
                // out parameter to be assigned on every path.
                Tracer.Warning($"Invalid page parameter '{actionParameter}' for page change action");

                modeName = null;
                workspaceName = null;
                pageName = null;
                return false;
            }
        }
    }
}
