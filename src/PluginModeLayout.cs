/*
 * Keeps a mode's layout as two arrays of action items: command items for buttons and adjustment
 * items for encoders. The name-only constructor seeds both arrays from the generic actions, with
 * no parameters and no controls. Adding and removing items reassigns the array fields with the
 * results of the AddRange and RemoveAll helpers.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    [DebuggerDisplay("Name '{Name}' CommandItems '{CommandItems.Length}' AdjustmentItems '{AdjustmentItems.Length}'")]
    public class PluginModeLayout
    {
        public String Name { get; }

        private PluginModeLayoutItem[] _commandItems;
        private PluginModeLayoutItem[] _adjustmentItems;

        public PluginModeLayout(String name)
        {
            // Local helper that builds one empty layout item for each generic command action
            // (true) or adjustment action (false).
            List<PluginModeLayoutItem> GetLayoutItems(Boolean isCommand)
            {
                var result = new List<PluginModeLayoutItem>();
                foreach (var action in GenericActions.GetActions(isCommand))
                {
                    // Uses an empty action parameter and empty default and other control arrays.
                    result.Add(new PluginModeLayoutItem(action.Name, "", new DeviceControl[0], new DeviceControl[0]));
                }
                return result;
            }

            this.Name = name;
            this._commandItems = GetLayoutItems(true).ToArray();
            this._adjustmentItems = GetLayoutItems(false).ToArray();
        }

        public PluginModeLayout(String name, PluginModeLayoutItem[] commandItems, PluginModeLayoutItem[] adjustmentItems)
        {
            this.Name = name;
            this._commandItems = commandItems;
            this._adjustmentItems = adjustmentItems;
        }

        public PluginModeLayoutItem[] GetItems(DeviceControlType controlType)
        {
            switch (controlType)
            {
                case DeviceControlType.Button:
                    return _commandItems;

                case DeviceControlType.Encoder:
                    return _adjustmentItems;
            }
            // Only Button and Encoder are accepted here, while AddItems and RemoveItem send every
            // type other than Button to the adjustment items.
            throw new ArgumentException($"Unknown device control type {controlType}");
        }

        public void AddItems(DeviceControlType controlType, List<PluginModeLayoutItem> layoutItems)
        {
            if (DeviceControlType.Button == controlType)
            {
                // Any control type other than Button goes to the adjustment array in the else
                // branch below.
                _commandItems = _commandItems.AddRange(layoutItems);
            }
            else
            {
                _adjustmentItems = _adjustmentItems.AddRange(layoutItems);
            }
        }

        public void RemoveItem(DeviceControlType controlType, String actionName)
        {
            if (DeviceControlType.Button == controlType)
            {
                // The predicate matches on action name only, so items with the same name and
                // different parameters are all passed to RemoveAll.
                _commandItems = _commandItems.RemoveAll(l => l.ActionName.EqualsNoCase(actionName));
            }
            else
            {
                _adjustmentItems = _adjustmentItems.RemoveAll(l => l.ActionName.EqualsNoCase(actionName));
            }
        }

        public Boolean HasName(String name) => this.Name.EqualsNoCase(name);
    }
}
