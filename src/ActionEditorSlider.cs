/*
 * A number selector control of type Slider, built from a name, label text and optional
 * description.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorSlider : ActionEditorNumberSelector
    {
        public ActionEditorSlider(String name, String labelText, String description = null)
            : base(ActionEditorControlType.Slider, name, labelText, description)
        {
        }
    }
}
