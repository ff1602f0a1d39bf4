namespace Zalbevan
{
    /// <summary>
    /// KeyboardKey is 0 and so the value of an unset field.
    /// </summary>
    public enum ActionEditorKeyboardKeyBehavior
    {
        KeyboardKey,
        KeyboardChar,
    }
}
