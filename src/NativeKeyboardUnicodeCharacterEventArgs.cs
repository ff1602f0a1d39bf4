/*
 * Immutable event data carrying a single UTF-16 character, set once by the constructor.
 */
namespace Zalbevan
{
    using System;

    public class NativeKeyboardUnicodeCharacterEventArgs : EventArgs
    {
        public Char UnicodeChar { get; }

        public NativeKeyboardUnicodeCharacterEventArgs(Char unicodeChar)
        {
            UnicodeChar = unicodeChar;
        }
    }
}
