namespace Zalbevan
{
    using System;

    /// <summary>
    /// Text field shown as a control of the Textbox type.
    /// </summary>
    public class ActionEditorTextbox : ActionEditorTextboxBase<ActionEditorTextbox>
    {
        public ActionEditorTextbox(String name, String labelText, String description = null)
            : base(ActionEditorControlType.Textbox, name, labelText, description)
        {
        }
    }
}
