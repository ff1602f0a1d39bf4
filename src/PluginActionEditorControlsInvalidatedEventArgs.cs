/*
 * Event data signalling that an action's controls were invalidated, holding only the action name.
 */
namespace Zalbevan
{
    using System;

    public class PluginActionEditorControlsInvalidatedEventArgs : PluginActionEditorEventArgs
    {
        public PluginActionEditorControlsInvalidatedEventArgs(String actionName)
            : base(actionName)
        {
        }
    }
}
