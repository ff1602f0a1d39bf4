/*
 * Base for editor event data about one named control, adding the control name to the editor state.
 */
namespace Zalbevan
{
    using System;

    public abstract class ActionEditorControlEventArgs : ActionEditorStateEventArgs
    {
        public String ControlName { get; }

        public ActionEditorControlEventArgs(ActionEditorState actionEditorState, String controlName)
            : base(actionEditorState)
            => this.ControlName = controlName;
    }
}
