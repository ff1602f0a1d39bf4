namespace Zalbevan
{
    /// <summary>
    /// The values the editor's controls hold right now, keyed by control name without regard to
    /// case; the host fills it and hands it to the editor events.
    /// </summary>
    public class ActionEditorState : StringDictionaryNoCase
    {
    }
}
