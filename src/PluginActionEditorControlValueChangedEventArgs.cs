/*
 * Event data for a changed control value, giving both the value string and its display name along
 * with the action and control names.
 */
namespace Zalbevan
{
    using System;

    public class PluginActionEditorControlValueChangedEventArgs : PluginActionEditorControlEventArgs
    {
        public String ControlValue { get; }
        public String ControlDisplayName { get; }

        public PluginActionEditorControlValueChangedEventArgs(String actionName, String controlName, String controlValue, String controlDisplayName)
            : base(actionName, controlName)
        {
            this.ControlValue = controlValue;
            this.ControlDisplayName = controlDisplayName;
        }
    }
}
