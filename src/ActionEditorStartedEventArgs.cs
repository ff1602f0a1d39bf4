/*
 * Event data for the start of an editing session, carrying only the editor state.
 */
namespace Zalbevan
{
    public class ActionEditorStartedEventArgs : ActionEditorStateEventArgs
    {
        public ActionEditorStartedEventArgs(ActionEditorState actionEditorState)
            : base(actionEditorState)
        {
        }
    }
}
