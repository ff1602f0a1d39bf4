/*
 * Event data naming a control property and its new value, both as strings, along with the action
 * and control names.
 */
namespace Zalbevan
{
    using System;

    public class PluginActionEditorControlPropertyValueChangedEventArgs : PluginActionEditorControlEventArgs
    {
        public String PropertyName { get; }
        public String PropertyValue { get; }

        public PluginActionEditorControlPropertyValueChangedEventArgs(String actionName, String controlName, String propertyName, String propertyValue)
            : base(actionName, controlName)
        {
            this.PropertyName = propertyName;
            this.PropertyValue = propertyValue;
        }
    }
}
