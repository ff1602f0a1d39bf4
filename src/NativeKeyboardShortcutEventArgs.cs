/*
 * Immutable event data for a keyboard shortcut: a key, a display name, an unsigned keyboard layout
 * id and a native data string, all set once by the constructor.
 */
namespace Zalbevan
{
    using System;

    public class NativeKeyboardShortcutEventArgs : EventArgs
    {
        public KeyboardKey KeyboardKey { get; }
        public string DisplayName { get; }
        public UInt32 KeyboardLayoutId { get; }
        public String NativeData { get; }

        /// <summary>
        /// displayName comes last in the parameter list, not in property order.
        /// </summary>
        public NativeKeyboardShortcutEventArgs(KeyboardKey keyboardKey, UInt32 keyboardLayoutId, String nativeData, String displayName)
        {
            KeyboardKey = keyboardKey;
            KeyboardLayoutId = keyboardLayoutId;
            NativeData = nativeData;
            DisplayName = displayName;
        }
    }
}
