/*
 * Event data that handlers fill in when a listbox asks for its items: AddItem appends entries to
 * Items and SetSelectedItemName records the chosen one. ActionEditor hands this object back to its
 * caller after the handlers run.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    public class ActionEditorListboxItemsRequestedEventArgs : ActionEditorControlEventArgs
    {
        public String SelectedItemName { get; private set; }
        public List<ActionEditorListboxItem> Items { get; } = new List<ActionEditorListboxItem>();

        public ActionEditorListboxItemsRequestedEventArgs(ActionEditorState actionEditorState, String controlName)
            : base(actionEditorState, controlName)
        {
        }

        /// <summary>
        /// Items keep the order of the AddItem calls.
        /// </summary>
        public void AddItem(String name, String displayName, String description)
        {
            this.Items.Add(new ActionEditorListboxItem(name, displayName, description));
        }

        /// <summary>
        /// The name is stored as given and not looked up in Items.
        /// </summary>
        public void SetSelectedItemName(String selectedItemName)
        {
            this.SelectedItemName = selectedItemName;
        }
    }
}
