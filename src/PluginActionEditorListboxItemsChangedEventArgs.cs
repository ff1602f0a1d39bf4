/*
 * Event data signalling that a named listbox control's items changed for an action.
 */
namespace Zalbevan
{
    using System;

    public class PluginActionEditorListboxItemsChangedEventArgs : PluginActionEditorControlEventArgs
    {
        public PluginActionEditorListboxItemsChangedEventArgs(String actionName, String controlName)
            : base(actionName, controlName)
        {
        }
    }
}
