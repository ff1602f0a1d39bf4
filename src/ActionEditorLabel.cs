/*
 * A control of type Label built from a name, label text and an optional description.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorLabel : ActionEditorControl<ActionEditorLabel>
    {
        public ActionEditorLabel(String name, String labelText, String description = null)
            : base(ActionEditorControlType.Label, name, labelText, description)
        {
        }
    }
}
