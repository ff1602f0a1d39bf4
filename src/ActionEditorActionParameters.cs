namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The control values the host saved for an action editor action, keyed by control name
    /// without regard to case.
    /// </summary>
    public class ActionEditorActionParameters : StringDictionaryNoCase
    {
        public ActionEditorActionParameters()
        {
        }

        public ActionEditorActionParameters(IDictionary<String, String> controlValues)
            : base(controlValues)
        {
        }

        /// <summary>
        /// Does not depend on the order of the values, so equal sets share one multistate state.
        /// </summary>
        public UInt64 GetHashCode64() => this.GetKnuthHash();

        /// <summary>
        /// Equal values compare equal, so the adjustment queue merges steps for the same settings.
        /// </summary>
        public override Boolean Equals(Object obj)
            => obj is ActionEditorActionParameters that && that.Count == this.Count
               && this.All(pair => that.TryGetValue(pair.Key, out var value) && String.Equals(value, pair.Value));

        public override Int32 GetHashCode() => this.GetHashCode64().GetHashCode();
    }
}
