/*
 * Base event data for plugin editor events, holding the name of the action concerned.
 */
namespace Zalbevan
{
    using System;

    public abstract class PluginActionEditorEventArgs : EventArgs
    {
        public String ActionName { get; }

        public PluginActionEditorEventArgs(String actionName)
            => this.ActionName = actionName;
    }
}
