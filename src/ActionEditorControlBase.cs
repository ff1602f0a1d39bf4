namespace Zalbevan
{
    using System;

    /// <summary>
    /// An action editor control as the host shows it: its type, its name (the key of its value in
    /// the action parameters), its label and description.
    /// </summary>
    public abstract class ActionEditorControlBase
    {
        public ActionEditorControlType Type { get; }

        public String Name { get; }

        public String LabelText { get; }

        public String Description { get; }

        protected ActionEditorControlBase(ActionEditorControlType type, String name, String labelText, String description)
        {
            this.Type = type;
            this.Name = name;
            this.LabelText = labelText;
            this.Description = description;
        }
    }
}
