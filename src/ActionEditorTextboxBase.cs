/*
 * Shared base for text box controls, adding an optional placeholder string that starts as null.
 */
namespace Zalbevan
{
    using System;

    public abstract class ActionEditorTextboxBase<T> : ActionEditorControl<T>
        where T : ActionEditorControlBase
    {
        public String Placeholder { get; private set; } = null;

        protected ActionEditorTextboxBase(ActionEditorControlType type, String name, String labelText, String description)
            : base(type, name, labelText, description)
        {
        }

        /// <summary>
        /// Returns this as T so the setter chains with the concrete control type.
        /// </summary>
        public T SetPlaceholder(String placeholder)
        {
            this.Placeholder = placeholder;

            return this as T;
        }
    }
}
