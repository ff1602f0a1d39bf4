namespace Zalbevan
{
    /// <summary>
    /// Modifier keywords of KeyboardApi.SendShortcut ("{CTRL}"); each value is its ModifierKey flag.
    /// </summary>
    public enum KeyboardShortcutModifier
    {
        None = 0,
        SHIFT = ModifierKey.Shift,
        CTRL = ModifierKey.ControlOrCommand,
        ALT = ModifierKey.Alt,
        WIN = ModifierKey.Windows,
    }
}
