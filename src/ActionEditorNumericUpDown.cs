/*
 * A number selector control of type NumericUpDown, built from a name, label text and optional
 * description.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorNumericUpDown : ActionEditorNumberSelector
    {
        public ActionEditorNumericUpDown(String name, String labelText, String description = null)
            : base(ActionEditorControlType.NumericUpDown, name, labelText, description)
        {
        }
    }
}
