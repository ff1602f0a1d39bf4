namespace Zalbevan
{
    using System;

    /// <summary>
    /// Shared base of the numeric up-down and the slider.
    /// </summary>
    public abstract class ActionEditorNumberSelector : ActionEditorControl<ActionEditorNumberSelector>
    {
        protected ActionEditorNumberSelector(ActionEditorControlType type, String name, String labelText, String description)
            : base(type, name, labelText, description)
        {
        }
    }
}
