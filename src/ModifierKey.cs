namespace Zalbevan
{
    using System;

    /// <summary>
    /// Modifier flags; AltOrOption and Command are the names that KeyboardExtensions.GetString writes.
    /// </summary>
    [Flags]
    public enum ModifierKey
    {
        None = 0,
        Shift = 0x0001,
        Control = 0x0002,
        Alt = 0x0004,
        Windows = 0x0008,
        ControlOrCommand = 0x0010,
        CapsLock = 0x0020,
        AltOrOption = Alt,
        Command = Windows,
    }
}
