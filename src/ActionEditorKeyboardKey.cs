/*
 * A keyboard-key control whose Behavior starts as KeyboardKey and can be changed through
 * SetBehavior.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorKeyboardKey : ActionEditorControl<ActionEditorKeyboardKey>
    {
        public ActionEditorKeyboardKeyBehavior Behavior { get; private set; } = ActionEditorKeyboardKeyBehavior.KeyboardKey;

        public ActionEditorKeyboardKey(String name, String labelText, String description = null)
            : base(ActionEditorControlType.KeyboardKey, name, labelText, description)
        {
        }

        /// <summary>
        /// Returns this instance so the call can be chained after AddControlEx.
        /// </summary>
        public ActionEditorKeyboardKey SetBehavior(ActionEditorKeyboardKeyBehavior behavior)
        {
            this.Behavior = behavior;

            return this;
        }
    }
}
