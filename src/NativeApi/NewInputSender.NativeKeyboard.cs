namespace Zalbevan
{
    using System;
    using System.Text;

    using Zalbevan.WinApi;

    public static partial class NewInputSender
    {
        /// <summary>
        /// Reports the shortcuts the user presses and the characters they give in the layout of
        /// the foreground window. The keyboard hook runs only while someone listens.
        /// </summary>
        public sealed class NativeKeyboard : INativeKeyboard
        {
            private const UInt32 MAPVK_VK_TO_VSC = 0;
            // Leaves the keyboard state alone, so a dead key typed by the user still combines.
            private const UInt32 ToUnicodeKeepState = 0x0004;

            private static readonly Lazy<NativeKeyboard> _instance = new Lazy<NativeKeyboard>(() => new NativeKeyboard());

            public static NativeKeyboard GetInstance() => _instance.Value;

            private readonly KeyboardHook _keyboardHook = new KeyboardHook();
            private EventHandler<NativeKeyboardShortcutEventArgs> _keyboardShortcutPressed;
            private EventHandler<NativeKeyboardUnicodeCharacterEventArgs> _unicodeCharacterTyped;
            private Boolean _isHooked;

            private NativeKeyboard() => this._keyboardHook.KeyboardEvent += this.OnKeyboardEvent;

            public event EventHandler<NativeKeyboardShortcutEventArgs> KeyboardShortcutPressed
            {
                add { lock (this._keyboardHook) { this._keyboardShortcutPressed += value; this.UpdateHook(); } }
                remove { lock (this._keyboardHook) { this._keyboardShortcutPressed -= value; this.UpdateHook(); } }
            }

            public event EventHandler<NativeKeyboardUnicodeCharacterEventArgs> UnicodeCharacterTyped
            {
                add { lock (this._keyboardHook) { this._unicodeCharacterTyped += value; this.UpdateHook(); } }
                remove { lock (this._keyboardHook) { this._unicodeCharacterTyped -= value; this.UpdateHook(); } }
            }

            private void UpdateHook()
            {
                var isListened = (this._keyboardShortcutPressed != null) || (this._unicodeCharacterTyped != null);
                if (isListened && !this._isHooked)
                {
                    this._keyboardHook.Start();
                }
                else if (!isListened && this._isHooked)
                {
                    this._keyboardHook.Stop();
                }
                this._isHooked = isListened;
            }

            private void OnKeyboardEvent(Object sender, KeyboardHookKeyboardEventArgs e)
            {
                // A modifier alone makes no shortcut; it is reported with the key it goes with.
                if (!e.IsPressed || IsModifier(e.VirtualKeyCode))
                {
                    return;
                }

                var modifierKeys = GetPressedModifierKeys();
                var keyboardLayout = Win32ApiImport.GetCurrentKeyboardLayout(Win32NativeMethods.GetForegroundWindow());
                var scanCode = Win32NativeMethods.MapVirtualKeyEx((UInt32)e.VirtualKeyCode, MAPVK_VK_TO_VSC, keyboardLayout);

                var keyboardKey = new KeyboardKey(e.VirtualKeyCode, modifierKeys);
                // The layout's language id, the form TryChangeKeyboardLayout reports too.
                var keyboardLayoutId = (UInt32)(keyboardLayout.ToInt64() & 0xFFFF);
                var handler = this._keyboardShortcutPressed;
                if (handler != null)
                {
                    Helpers.BeginInvoke(handler, this, new NativeKeyboardShortcutEventArgs(keyboardKey, keyboardLayoutId, $"{(UInt16)e.VirtualKeyCode:X2}:{scanCode:X2}", keyboardKey.GetDisplayName()));
                }

                var characterHandler = this._unicodeCharacterTyped;
                if (characterHandler != null)
                {
                    var keyState = new Byte[256];
                    keyState[Win32NativeMethods.VK_SHIFT] = (Byte)(modifierKeys.HasFlag(ModifierKey.Shift) ? 0x80 : 0);
                    keyState[Win32NativeMethods.VK_CONTROL] = (Byte)(modifierKeys.HasFlag(ModifierKey.Control) ? 0x80 : 0);
                    keyState[Win32NativeMethods.VK_MENU] = (Byte)(modifierKeys.HasFlag(ModifierKey.Alt) ? 0x80 : 0);
                    keyState[Win32NativeMethods.VK_CAPITAL] = (Byte)(Win32NativeMethods.GetKeyState(Win32NativeMethods.VK_CAPITAL) & 1);

                    var text = new StringBuilder(4);
                    if (Win32NativeMethods.ToUnicodeEx((UInt32)e.VirtualKeyCode, scanCode, keyState, text, text.Capacity, ToUnicodeKeepState, keyboardLayout) == 1)
                    {
                        Helpers.BeginInvoke(characterHandler, this, new NativeKeyboardUnicodeCharacterEventArgs(text[0]));
                    }
                }
            }

            private static Boolean IsModifier(VirtualKeyCode virtualKeyCode)
            {
                switch (virtualKeyCode)
                {
                    case VirtualKeyCode.Shift:
                    case VirtualKeyCode.ShiftLeft:
                    case VirtualKeyCode.ShiftRight:
                    case VirtualKeyCode.Control:
                    case VirtualKeyCode.ControlLeft:
                    case VirtualKeyCode.ControlRight:
                    case VirtualKeyCode.Alt:
                    case VirtualKeyCode.AltLeft:
                    case VirtualKeyCode.AltRight:
                    case VirtualKeyCode.WindowsLeft:
                    case VirtualKeyCode.WindowsRight:
                        return true;
                    default:
                        return false;
                }
            }

            private static ModifierKey GetPressedModifierKeys()
            {
                Boolean IsDown(Int32 virtualKey) => (Win32NativeMethods.GetAsyncKeyState(virtualKey) & 0x8000) != 0;

                var modifierKeys = ModifierKey.None;
                if (IsDown(Win32NativeMethods.VK_SHIFT))
                {
                    modifierKeys |= ModifierKey.Shift;
                }
                if (IsDown(Win32NativeMethods.VK_CONTROL))
                {
                    modifierKeys |= ModifierKey.Control;
                }
                if (IsDown(Win32NativeMethods.VK_MENU))
                {
                    modifierKeys |= ModifierKey.Alt;
                }
                if (IsDown(Win32NativeMethods.VK_LWIN) || IsDown(Win32NativeMethods.VK_RWIN))
                {
                    modifierKeys |= ModifierKey.Windows;
                }
                return modifierKeys;
            }
        }
    }
}
