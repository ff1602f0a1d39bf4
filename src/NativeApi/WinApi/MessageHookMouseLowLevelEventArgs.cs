namespace Zalbevan.WinApi
{
    using System;

    /// <summary>
    /// The mouse message (WM_MOUSEMOVE, WM_LBUTTONUP...) and the cursor position in screen
    /// coordinates.
    /// </summary>
    public class MessageHookMouseLowLevelEventArgs : EventArgs
    {
        public Int32 Message { get; }

        public Int32 X { get; }

        public Int32 Y { get; }

        public MessageHookMouseLowLevelEventArgs(Int32 message, Int32 x, Int32 y)
        {
            this.Message = message;
            this.X = x;
            this.Y = y;
        }
    }
}
