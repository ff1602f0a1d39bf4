/*
 * A control of type Hidden that takes only a name, with null label text and description.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorHidden : ActionEditorControl<ActionEditorHidden>
    {
        public ActionEditorHidden(String name)
            : base(ActionEditorControlType.Hidden, name, null, null)
        {
        }
    }
}
