namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    public class StringDictionaryNoCase : DictionaryNoCase<String>
    {
        public StringDictionaryNoCase() { }

        public StringDictionaryNoCase(Int32 capacity) : base(capacity) { }

        public StringDictionaryNoCase(IDictionary<String, String> dictionary) : base(dictionary) { }

        protected StringDictionaryNoCase(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }

        // Unique hash that doesn't depend on order
        public UInt64 GetKnuthHash()
        {
            UInt64 hash = 0;
            foreach (var key in this.Keys)
            {
                hash += key.GetKnuthHash();
            }
            foreach (var value in this.Values)
            {
                // A null value would fail here unless GetKnuthHash handles null.
                hash += value.GetKnuthHash();
            }
            return hash;
        }
    }
}
