namespace Zalbevan
{
    using System;

    /// <summary>
    /// List shown as a control of the Listbox type; its items come through
    /// ActionEditor.ListboxItemsRequested.
    /// </summary>
    public class ActionEditorListbox : ActionEditorControl<ActionEditorListbox>
    {
        public ActionEditorListbox(String name, String labelText, String description = null)
            : base(ActionEditorControlType.Listbox, name, labelText, description)
        {
        }
    }
}
