namespace Zalbevan
{
    using System;

    /// <summary>
    /// What an action editor action reports back to its plugin; every call names the action.
    /// </summary>
    public interface IActionEditorActionEvents
    {
        void ActionImageChanged(String actionName);

        void AdjustmentValueChanged(String actionName);

        void ListboxItemsChanged(String actionName, String controlName);

        void InvalidateControls(String actionName);
    }
}
