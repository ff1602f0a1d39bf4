namespace Zalbevan
{
    using System;

    /// <summary>
    /// One entry of a list box control: Name is the value stored when it is chosen.
    /// </summary>
    public class ActionEditorListboxItem
    {
        public String Name { get; }

        public String DisplayName { get; }

        public String Description { get; }

        public ActionEditorListboxItem(String name, String displayName, String description)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.Description = description;
        }
    }
}
