/*
 * Event data for a changed control value, carrying the editor state and control name with nothing
 * added.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorControlValueChangedEventArgs : ActionEditorControlEventArgs
    {
        public ActionEditorControlValueChangedEventArgs(ActionEditorState actionEditorState, String controlName)
            : base(actionEditorState, controlName)
        {
        }
    }
}
