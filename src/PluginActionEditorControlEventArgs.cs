/*
 * Base for plugin editor event data about one control, adding the control name to the action name.
 */
namespace Zalbevan
{
    using System;

    public abstract class PluginActionEditorControlEventArgs : PluginActionEditorEventArgs
    {
        public String ControlName { get; }

        public PluginActionEditorControlEventArgs(String actionName, String controlName)
            : base(actionName)
            => this.ControlName = controlName;
    }
}
