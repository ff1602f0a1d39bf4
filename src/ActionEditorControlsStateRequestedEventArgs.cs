/*
 * Event data for a request for control states, carrying only the editor state.
 */
namespace Zalbevan
{
    public class ActionEditorControlsStateRequestedEventArgs : ActionEditorStateEventArgs
    {
        public ActionEditorControlsStateRequestedEventArgs(ActionEditorState actionEditorState)
            : base(actionEditorState)
        {
        }
    }
}
