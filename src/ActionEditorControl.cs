namespace Zalbevan
{
    using System;

    /// <summary>
    /// Base of the concrete controls; T is the control type that ActionEditor.AddControlEx
    /// returns. The constraint stays at ActionEditorControlBase so that ActionEditorTextboxBase can
    /// pass its own T through.
    /// </summary>
    public abstract class ActionEditorControl<T> : ActionEditorControlBase
        where T : ActionEditorControlBase
    {
        protected ActionEditorControl(ActionEditorControlType type, String name, String labelText, String description)
            : base(type, name, labelText, description)
        {
        }
    }
}
