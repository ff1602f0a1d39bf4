namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The controls of one action editor in the order they were added, found by name without
    /// regard to case.
    /// </summary>
    public class ActionEditorControlCollection
    {
        private readonly List<ActionEditorControlBase> _controls = new List<ActionEditorControlBase>();

        public IEnumerable<ActionEditorControlBase> GetControls() => this._controls;

        public void Clear() => this._controls.Clear();

        public Boolean TryGetValue(String name, out ActionEditorControlBase control)
        {
            control = this._controls.Find(c => c.Name.EqualsNoCase(name));
            return control != null;
        }

        public void Add(ActionEditorControlBase control) => this._controls.Add(control);
    }
}
