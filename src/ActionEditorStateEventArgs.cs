/*
 * Base event data holding the ActionEditorState; several editor event args classes derive from it.
 */
namespace Zalbevan
{
    using System;

    public abstract class ActionEditorStateEventArgs : EventArgs
    {
        public ActionEditorState ActionEditorState { get; }

        public ActionEditorStateEventArgs(ActionEditorState actionEditorState)
            => this.ActionEditorState = actionEditorState;
    }
}
