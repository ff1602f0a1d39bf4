namespace Zalbevan
{
    public enum ActionEditorControlType
    {
        Hidden,
        Label,
        Separator,
        Textbox,
        KeyboardKey,
        NumericUpDown,
        Slider,
    }
}
