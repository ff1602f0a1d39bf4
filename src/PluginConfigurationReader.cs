/*
 * Turns a plugin configuration XML string into plugin info, a name-sorted list of actions and a
 * tree of modes, each mode tied to a named layout of button and encoder items. Read is the entry
 * point, and its steps depend on state left by earlier ones: layout reading looks up reset actions
 * in PluginActions and expands names through _aliases, mode reading resolves layouts from
 * _layouts, and mode assignment needs both modes and actions. Each section is found by a fresh
 * XmlReader that scans the whole string from its start. A missing actions, layouts or modes
 * section throws InvalidOperationException, while a missing plugin or aliases section is
 * tolerated.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;

    #region PluginConfigurationReader class

    // Reads plugin configuration from an xml file
    internal class PluginConfigurationReader
    {
        /// <summary>
        /// Set at the start of Read and passed into PluginInfo and every PluginMode.
        /// </summary>
        private String _pluginName;
        /// <summary>
        /// Filled in document order, so a layout can only use base layouts that appear before it;
        /// ReadModes reads layouts by name from here.
        /// </summary>
        private Dictionary<String, PluginModeLayout> _layouts = new Dictionary<String, PluginModeLayout>();
        /// <summary>
        /// Maps an alias name to a semicolon-separated list of control names; keys are matched with
        /// the default case-sensitive string comparison.
        /// </summary>
        private Dictionary<String, String> _aliases = new Dictionary<String, String>();

        /// <summary>
        /// Left as it was when the XML has no plugin element.
        /// </summary>
        public PluginInfo PluginInfo { get; private set; }
        public List<PluginAction> PluginActions { get; } = new List<PluginAction>();
        /// <summary>
        /// Holds only top-level modes; sub-modes hang off each PluginMode.
        /// </summary>
        public PluginMode[] PluginModes { get; private set; }

        #region Methods

        // Reads plugin configuration from an XML string
        public void Read(String pluginName, String xml)
        {
            _pluginName = pluginName;
            this.ReadPluginInfo(xml);
            this.ReadActions(xml);
            this.ReadAliases(xml);
            this.ReadLayouts(xml);
            this.ReadModes(xml);
            this.AssignActionModes();
        }

        // Assigns a mode to each action
        private void AssignActionModes()
        {
            // Only the count of top-level modes is checked, so a single top-level mode with
            // several sub-modes never reaches SetSupportedModes.
            if(this.PluginModes.Length > 1)
            {
                var pluginModeActions = new Dictionary<String, List<String>>();

                // Modes that are not customizable, or whose layouts name no actions, get no map
                // entry, so they never appear in any action's supported modes. Distinct works per
                // control type, so a name on both a button and an encoder is listed twice, which
                // the Contains check below tolerates.
                void AddModeActions(PluginMode pluginMode)
                {
                    if (pluginMode.IsCustomizable)
                    {
                        var actionLayoutNames = new List<String>();
                        actionLayoutNames.AddRange(pluginMode.GetLayoutItems(DeviceControlType.Button)
                            .Select(layoutItem => layoutItem.ActionName).Distinct());
                        actionLayoutNames.AddRange(pluginMode.GetLayoutItems(DeviceControlType.Encoder)
                            .Select(layoutItem => layoutItem.ActionName).Distinct());

                        if (actionLayoutNames.Count > 0)
                        {
                            // Keyed by mode name, so a later mode or sub-mode with the same name
                            // replaces the earlier list.
                            pluginModeActions[pluginMode.Name] = actionLayoutNames;
                        }
                    }
                }

                foreach (var pluginMode in this.PluginModes)
                {
                    AddModeActions(pluginMode);

                    // Walks one level of sub-modes; sub-modes of a sub-mode are not visited here.
                    foreach (var pluginSubMode in pluginMode.GetSubModes())
                    {
                        AddModeActions(pluginSubMode);
                    }
                }

                foreach (var pluginAction in this.PluginActions)
                {
                    // Names match case-insensitively. For example, an action on an encoder in
                    // modes Edit and Mix receives both names, and an action named in no layout
                    // receives an empty sequence.
                    var modes = pluginModeActions.Where(m => m.Value.ContainsNoCase(pluginAction.Name)).Select(m => m.Key);
                    pluginAction.SetSupportedModes(modes);
                }
            }
        }

        // Reads actions from an XML string
        private void ReadActions(String xml)
        {
            // Cleared so that a second Read does not add to the actions from the first.
            this.PluginActions.Clear();
            using var reader = XmlReader.Create(new StringReader(xml));

            if(!reader.ReadToFollowing("actions"))
            {
                throw new InvalidOperationException("'actions' tag not found");
            }

            // ReadOuterXml below leaves the reader on the node right after the group, which can
            // itself be the next group; ReadToFollowing would move past that node.
            while(reader.ReadToCurrentOrFollowing("group"))
            {
                // A group without displayName gives its actions an empty group name.
                var groupName = reader.GetAttribute("displayName") ?? "";
                // ReadOuterXml moves the reader past the whole group, so the next search starts
                // after it. The group's XML is then scanned three separate times, once each for
                // commands, adjustments and doubles.
                var outerXml = reader.ReadOuterXml();
                this.ReadActions(groupName, outerXml, true);
                this.ReadActions(groupName, outerXml, false);
                this.ReadDoubleActions(groupName, outerXml);
            }

            // Unlike a missing actions element, finding no actions only logs a warning.
            if(this.PluginActions.Count == 0)
            {
                Tracer.Warning("Action tags not found");
            }
            // Sorted with String.CompareTo, so reset actions land between the other actions by
            // name rather than beside their adjustments.
            this.PluginActions.Sort((x, y) => x.Name.CompareTo(y.Name));
        }

        // Reads the action type ('command' or 'adjustment') from an XML string
        private void ReadActions(String groupName, String xml, Boolean isCommand)
        {
            using var reader = XmlReader.Create(new StringReader(xml));
            var actionType = isCommand ? "command" : "adjustment";
            var operatingSystem = Helpers.GetOperatingSystem();

            // One pass finds either every command element or every adjustment element in the group
            // XML, depending on isCommand.
            while(reader.ReadToFollowing(actionType))
            {
                var name = reader.GetAttribute("name");
                var displayName = reader.GetAttribute("displayName") ?? name?.MakeDisplayName();
                var description = reader.GetAttribute("description") ?? "";
                var hasParameter = reader.GetAttribute("hasParameter", false);
                // Only adjustments can have a reset; a hasReset attribute on a command is ignored.
                var hasReset = !isCommand && reader.GetAttribute("hasReset", false);
                // A command takes a single key, while an adjustment pairs keyUp with keyDown.
                var shortcut = isCommand ? GetShortcut(reader.GetAttribute("key")) : GetShortcut(reader.GetAttribute("keyUp"), reader.GetAttribute("keyDown"));
                var superGroupName = reader.GetAttribute("superGroupName");
                // An absent deviceType gives UInt32.MaxValue, which has every bit set.
                var supportedDevices = (DeviceType)reader.GetAttribute("deviceType", UInt32.MaxValue);
                var profileActionType = reader.GetAttribute("profileActionType");
                var localize = reader.GetAttribute("localize", true);
                var autoRepeat = reader.GetAttribute("autoRepeatOnLongPress", false);
                // An absent supportedOs defaults to 0xFF and is masked against the current system
                // at the check below.
                var supportedOs = (ZalbevanOperatingSystem)reader.GetAttribute("supportedOs", 0xFF);
                var resetActionName = hasReset ? PluginAction.GetResetActionName(name) : null;

                // When supportedOs shares no bit with the current system, the action and its reset
                // are both left out.
                if((supportedOs & operatingSystem) == 0)
                {
                    Tracer.Trace($"Action '{name}' skipped because it is for '{supportedOs}' only");
                    continue;
                }
                var action = new PluginAction(isCommand, name, displayName, description, groupName, hasParameter, localize, supportedDevices, supportedOs, false, resetActionName, null, shortcut, superGroupName);

                if(!String.IsNullOrEmpty(profileActionType))
                {
                    action.MakeProfileAction(profileActionType);
                }

                // Auto-repeat is applied only to commands, even if an adjustment sets the
                // attribute.
                if(isCommand && autoRepeat)
                {
                    action.SetAutoRepeatOnLongPress(true);
                }
                this.PluginActions.Add(action);

                // The reset action is added right after its adjustment, using its own keyReset
                // shortcut and displayNameReset, and takes the same profile action type.
                if(hasReset)
                {
                    var resetShortcut = GetShortcut(reader.GetAttribute("keyReset"));
                    var resetDisplayName = reader.GetAttribute("displayNameReset") ?? action.GetResetDisplayName();
                    var resetAction = action.CreateResetAction(resetActionName, resetDisplayName, resetShortcut);

                    if(!String.IsNullOrEmpty(profileActionType))
                    {
                        resetAction.MakeProfileAction(profileActionType);
                    }
                    this.PluginActions.Add(resetAction);
                }

                // Returns null when the first key is absent or unknown, or when a second key name
                // is given but unknown. For example, an adjustment with a valid keyUp and no
                // keyDown passes null as keyName2 and gets a shortcut whose second key is null.
                KeyboardShortcut GetShortcut(String keyName1, String keyName2 = null)
                {
                    var key1 = keyName1 == null ? null : GetKeyboardKey(keyName1);
                    var key2 = keyName2 == null ? null : GetKeyboardKey(keyName2);
                    return null == key1 || keyName2 != null && null == key2 ? null : new KeyboardShortcut(key1, key2);
                }
            }
        }

        // Reads double actions from an XML string
        private void ReadDoubleActions(String groupName, String xml)
        {
            using var reader = XmlReader.Create(new StringReader(xml));

            while(reader.ReadToFollowing("double"))
            {
                var name = reader.GetAttribute("name");
                var displayName = reader.GetAttribute("displayName") ?? name?.MakeDisplayName();
                var description = reader.GetAttribute("description") ?? "";
                var hasParameter = reader.GetAttribute("hasParameter", false);
                var command = reader.GetAttribute("command");
                // Each direction falls back to the shared command, and the parameter attributes
                // below fall back to the shared parameter in the same way.
                var commandUp = reader.GetAttribute("commandUp") ?? command;
                var commandDown = reader.GetAttribute("commandDown") ?? command;
                var commandReset = reader.GetAttribute("commandReset") ?? command;
                var parameter = reader.GetAttribute("parameter");
                var parameterUp = reader.GetAttribute("parameterUp") ?? parameter;
                var parameterDown = reader.GetAttribute("parameterDown") ?? parameter;
                var parameterReset = reader.GetAttribute("parameterReset") ?? parameter;
                // Double actions skip the supportedOs filter and read no shortcut or device type.
                var action = new PluginDoubleAction(false, name, displayName, description, groupName, hasParameter,
                                                    commandUp, parameterUp, commandDown, parameterDown,
                                                    commandReset, parameterReset);
                this.PluginActions.Add(action);

                if(action.HasReset)
                {
                    var resetActionName = action.GetResetActionName();
                    var resetDisplayName = reader.GetAttribute("displayNameReset") ?? action.GetResetDisplayName();
                    // The reset copy uses the same commands and parameters; only its first
                    // argument, name and display name differ.
                    var resetAction = new PluginDoubleAction(true, resetActionName, resetDisplayName, description, groupName, hasParameter,
                                                             commandUp, parameterUp, commandDown, parameterDown,
                                                             commandReset, parameterReset);
                    this.PluginActions.Add(resetAction);
                }
            }
        }

        // Reads the plugin information from an XML string
        private void ReadPluginInfo(String xml)
        {
            using var reader = XmlReader.Create(new StringReader(xml));

            // No plugin element means no error and no PluginInfo.
            if(!reader.ReadToFollowing("plugin"))
            {
                return;
            }
            var displayName = reader.GetAttribute("displayName");
            var description = reader.GetAttribute("description");
            var author = reader.GetAttribute("author");
            var copyright = reader.GetAttribute("copyright");
            var version = reader.GetAttribute("version");
            var homepage = reader.GetAttribute("homepage");
            // Attributes that are absent are passed on as null.
            this.PluginInfo = new PluginInfo(_pluginName, displayName, description, author, copyright, version, homepage);
        }

        // Reads layouts from an XML string
        private void ReadLayouts(String xml)
        {
            _layouts.Clear();
            using var reader = XmlReader.Create(new StringReader(xml));

            if(!reader.ReadToFollowing("layouts"))
            {
                throw new InvalidOperationException("'layouts' tag not found");
            }

            while(reader.ReadToCurrentOrFollowing("layout"))
            {
                var layoutName = reader.GetAttribute("name");

                // Check if all the base layouts are defined
                var baseLayoutNames = reader.GetAttribute("base")?.Split(';', StringSplitOptions.RemoveEmptyEntries) ?? new String[0];
                var resultCommandItems = new List<PluginModeLayoutItem>();
                var resultAdjustmentItems = new List<PluginModeLayoutItem>();

                foreach(var baseLayoutName in baseLayoutNames)
                {
                    if(!_layouts.ContainsKey(baseLayoutName))
                    {
                        throw new InvalidOperationException($"'{layoutName}' layout: '{baseLayoutName}' base layout not found");
                    }
                    var baseLayout = _layouts[baseLayoutName];
                    resultCommandItems.AddRange(baseLayout.GetItems(DeviceControlType.Button));
                    resultAdjustmentItems.AddRange(baseLayout.GetItems(DeviceControlType.Encoder));
                }
                // Attributes are read before ReadOuterXml, which moves the reader past the whole
                // layout.
                var outerXml = reader.ReadOuterXml();
                // The first pass reads commands only, so it needs no adjustment list. The second
                // reads adjustments but also gets the command list, because reset items for
                // adjustments are added there as buttons.
                this.ReadLayoutItems(outerXml, true, resultCommandItems, null);
                this.ReadLayoutItems(outerXml, false, resultCommandItems, resultAdjustmentItems);
                var layout = new PluginModeLayout(layoutName, resultCommandItems.ToArray(), resultAdjustmentItems.ToArray());
                // A later layout with the same name replaces the earlier one.
                _layouts[layoutName] = layout;
            }

            if(_layouts.Count == 0)
            {
                throw new InvalidOperationException("'layout' tags not found");
            }
        }

        // Reads the layout item type ('command' or 'adjustment') from an XML string
        private void ReadLayoutItems(String xml, Boolean isCommand, List<PluginModeLayoutItem> commandItems, List<PluginModeLayoutItem> adjustmentItems)
        {
            using var reader = XmlReader.Create(new StringReader(xml));
            var layoutItems = isCommand ? commandItems : adjustmentItems;
            var defaultControlTypeToUse = (DeviceControlType)(isCommand ? DeviceControlType.Button : DeviceControlType.Encoder);
            var layoutItemType = isCommand ? "command" : "adjustment";

            while(reader.ReadToFollowing(layoutItemType))
            {
                var name = reader.GetAttribute("name");
                var parameter = reader.GetAttribute("parameter");
                // Aliases are expanded here and again inside GetControls, so an alias whose value
                // names another alias is expanded one more level.
                var defaultControls = GetAliases(reader.GetAttribute("defaultControls"));
                var otherControls = GetAliases(reader.GetAttribute("otherControls"));
                AddLayoutItem(layoutItems, name, defaultControlTypeToUse);

                if(!isCommand)
                {
                    // The adjustment's action comes from PluginActions, which is why ReadActions
                    // must run before ReadLayouts.
                    var action = PluginActions.FirstOrDefault(a => a.HasName(name));
                    var hasReset = action?.HasReset ?? false;

                    if(hasReset)
                    {
                        // Only actions that have the same action name as the reset layout item can be reset actions
                        var resetActionName = action.GetResetActionName();
                        var resetAction = PluginActions.FirstOrDefault(a => a.HasName(resetActionName));

                        // The adjustment item was already added above; only its reset button item
                        // is skipped.
                        if(null == resetAction)
                        {
                            Tracer.Warning($"Reset action not found for '{name}'");
                            continue;
                        }
                        // The reset item shares the adjustment's parameter and control lists, but
                        // those controls are resolved as buttons.
                        AddLayoutItem(commandItems, resetActionName, DeviceControlType.Button);
                    }
                }

                // The local function uses parameter, defaultControls and otherControls from the
                // current loop iteration.
                void AddLayoutItem(List<PluginModeLayoutItem> layoutItems, String layoutItemName, DeviceControlType controlTypeToUse)
                {
                    var layoutItem = new PluginModeLayoutItem(layoutItemName, parameter, GetControls(defaultControls, controlTypeToUse), GetControls(otherControls, controlTypeToUse));
                    layoutItems.Add(layoutItem);
                }
            }
        }

        // Gets a keyboard key by its name
        internal static KeyboardKey GetKeyboardKey(String keyName)
        {
            var key = KeyboardExtensions.GetKeyboardKey(keyName);

            // Unknown names are logged and return null, which GetShortcut turns into no shortcut.
            if(null == key)
            {
                Tracer.Error($"'{keyName}' is not a valid key");
                return null;
            }
            return key;
        }

        // Gets control codes from a csv string
        private DeviceControl[] GetControls(String controlNames, DeviceControlType controlTypeToUse)
        {
            controlNames = GetAliases(controlNames);
            // Each name becomes a DeviceControl of the given type, and entries whose Code is 0 are
            // left out of the array.
            return controlNames.SplitCsv(';')
                               .Select(controlName => controlName.GetDeviceControl(controlTypeToUse))
                               .Where(c => c.Code != 0)
                               .ToArray();
        }

        // Gets a csv string where aliases are replaced with their defined control names
        private String GetAliases(String controlNames)
        {
            var names = new List<String>();
            var controls = controlNames.SplitCsv(';');

            foreach(var control in controls)
            {
                // Keeps the original order and replaces exact alias matches. For example, with
                // alias X set to "A;B", the input "X;C" becomes "A;B;C".
                names.Add(_aliases.ContainsKey(control) ? _aliases[control] : control);
            }
            return String.Join(";", names);
        }

        // Reads aliases from an XML string
        private void ReadAliases(String xml)
        {
            using var reader = XmlReader.Create(new StringReader(xml));
            _aliases.Clear();

            // The aliases section is optional; without it no names are replaced.
            if(!reader.ReadToFollowing("aliases"))
            {
                return;
            }

            while(reader.ReadToFollowing("alias"))
            {
                var name = reader.GetAttribute("name");
                var controls = reader.GetAttribute("controls");
                // A repeated alias name keeps the last controls value.
                _aliases[name] = controls;
            }
        }

        // Reads modes from an XML string
        private void ReadModes(String xml)
        {
            // A null parent marks the top-level call, which looks for the modes element.
            var modes = this.ReadModes(xml, null);
            this.PluginModes = modes.ToArray();
        }

        // Reads modes from an XML string
        private List<PluginMode> ReadModes(String xml, String parentName)
        {
            using var reader = XmlReader.Create(new StringReader(xml));

            if(parentName == null)
            {
                if(!reader.ReadToFollowing("modes"))
                {
                    throw new InvalidOperationException("'modes' tag not found");
                }
            }
            else
            {
                // In the recursive call the XML is a single mode element. These first reads
                // consume that mode itself, so the loop below sees only its nested modes.
                reader.ReadToFollowing("mode");
                // In the recursive call the XML is a single mode element; these reads move past
                // that mode's start tag so the loop sees only its nested modes.
                reader.Read();
            }
            var result = new List<PluginMode>();

            while(reader.ReadToCurrentOrFollowing("mode"))
            {
                var os = reader.GetAttribute("os");

                // "win" keeps the mode only on Windows and "mac" only on macOS, ignoring case; an
                // absent or other value keeps it everywhere.
                if(!String.IsNullOrEmpty(os) && (os.EqualsNoCase("win") && !Helpers.IsWindows() || os.EqualsNoCase("mac") && !Helpers.IsMacintosh()))
                {
                    // Skipped with its nested modes.
                    reader.Skip();
                    continue;
                }
                var name = reader.GetAttribute("name");
                var displayName = reader.GetAttribute("displayName") ?? name;
                var description = reader.GetAttribute("description") ?? "";
                var customizable = reader.GetAttribute("customizable", true);
                // Without layoutName, the layout with the mode's own name is used.
                var layoutName = reader.GetAttribute("layoutName") ?? name;
                var outerXml = reader.ReadOuterXml();
                // Recurses on this mode's XML with its name as parent and gets back its direct
                // child modes, each already built with its own children.
                var subModes = this.ReadModes(outerXml, name).ToArray();

                if(subModes.Length != 0)
                {
                    // Sub-mode's parent layouts can't be specified
                    layoutName = null;
                }
                // A mode with sub-modes has no layout; otherwise the dictionary indexer throws
                // KeyNotFoundException if no layout has that name.
                var layout = layoutName == null ? null : _layouts[layoutName];
                var pluginMode = new PluginMode(_pluginName, name, displayName, description, customizable, parentName, subModes, layout);
                result.Add(pluginMode);
            }
            // Only the top-level call requires at least one mode; an empty sub-mode list is
            // returned as is.
            return parentName == null && result.Count == 0 ? throw new InvalidOperationException("'mode' tags not found") : result;
        }

        #endregion
    }

    #endregion
}
