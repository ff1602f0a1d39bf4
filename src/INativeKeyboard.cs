namespace Zalbevan
{
    using System;

    /// <summary>
    /// Reports the keys the user types: each shortcut as a KeyboardKey in the active layout, and
    /// the character it produces.
    /// </summary>
    public interface INativeKeyboard
    {
        event EventHandler<NativeKeyboardShortcutEventArgs> KeyboardShortcutPressed;
        event EventHandler<NativeKeyboardUnicodeCharacterEventArgs> UnicodeCharacterTyped;
    }
}
