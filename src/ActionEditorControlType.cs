namespace Zalbevan
{
    /// <summary>
    /// Members take implicit numbers from 0 in this order, so inserting one shifts later values.
    /// </summary>
    public enum ActionEditorControlType
    {
        Hidden,
        Label,
        Separator,
        KeyboardKey,
        NumericUpDown,
        Slider,
        Textbox,
        Listbox,
    }
}
