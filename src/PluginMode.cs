/*
 * Describes one named mode of a plugin, with optional sub-modes, and forwards layout queries and
 * edits to its PluginModeLayout. When the layout is null, reads return an empty array and edits do
 * nothing. Names and plugin names are compared through EqualsNoCase.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    [DebuggerDisplay("Name '{Name}' ParentName '{ParentName}' LayoutName '{_layout.Name}' SubModes '{SubModes.Length}'")]
    public class PluginMode
    {
        public String PluginName { get; }
        public String Name { get; }
        public String DisplayName { get; }
        public String Description { get; }
        public String ParentName { get; }
        public Boolean IsCustomizable { get; }

        /// <summary>
        /// Never throws on null, because the constructor replaces a null sub-mode array with an
        /// empty one.
        /// </summary>
        public Boolean HasSubModes => _subModes.Length > 0;
        
        private readonly PluginMode[] _subModes;

        private readonly PluginModeLayout _layout;

        /// <summary>
        /// The short constructor builds a default layout named after the mode, and that layout is
        /// filled with one item per generic action.
        /// </summary>
        public PluginMode(String pluginName, String name, String displayName, String description = "", Boolean isCustomizable = true, String parentName = null, PluginMode[] subModes = null)
            : this(pluginName, name, displayName, description, isCustomizable, parentName, subModes, new PluginModeLayout(name))
        { }

        public PluginMode(String pluginName, String name, String displayName, String description, Boolean isCustomizable, String parentName, PluginMode[] subModes, PluginModeLayout layout)
        {
            this.PluginName = pluginName;
            this.Name = name;
            this.DisplayName = displayName;
            this.Description = description;

            this.ParentName = parentName;
            this.IsCustomizable = isCustomizable;

            this._subModes = subModes ?? Array.Empty<PluginMode>();

            this._layout = layout;
        }

        /// <summary>
        /// Returns the internal array itself, so changes made by the caller affect this mode.
        /// </summary>
        public PluginMode[] GetSubModes() => this._subModes;

        public PluginMode GetSubMode(String subModeName) => _subModes.ByName(subModeName);

        public Boolean HasName(String name) => Name.EqualsNoCase(name);

        /// <summary>
        /// Both the mode name and the owning plugin name must match.
        /// </summary>
        public Boolean IsSameAs(PluginMode that) => this.HasName(that?.Name) && this.PluginName.EqualsNoCase(that?.PluginName);

        /// <summary>
        /// A control type other than Button or Encoder makes PluginModeLayout.GetItems throw.
        /// </summary>
        public PluginModeLayoutItem[] GetLayoutItems(DeviceControlType controlType) => _layout?.GetItems(controlType) ?? Array.Empty<PluginModeLayoutItem>();

        public void AddLayoutItems(DeviceControlType controlType, List<PluginModeLayoutItem> layoutItems) => _layout?.AddItems(controlType, layoutItems);

        public void RemoveLayoutItem(DeviceControlType controlType, String actionName) => _layout?.RemoveItem(controlType, actionName);
    }
}
