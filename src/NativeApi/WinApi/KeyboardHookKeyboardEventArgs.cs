namespace Zalbevan.WinApi
{
    using System;

    public class KeyboardHookKeyboardEventArgs : EventArgs
    {
        public Boolean IsPressed { get; }

        public VirtualKeyCode VirtualKeyCode { get; }

        public KeyboardHookKeyboardEventArgs(Boolean isPressed, VirtualKeyCode virtualKeyCode)
        {
            this.IsPressed = isPressed;
            this.VirtualKeyCode = virtualKeyCode;
        }
    }
}
