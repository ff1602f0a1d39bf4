/*
 * A control of type Separator that takes only a name, with null label text and description.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorSeparator : ActionEditorControl<ActionEditorSeparator>
    {
        public ActionEditorSeparator(String name)
            : base(ActionEditorControlType.Separator, name, null, null)
        {
        }
    }
}
