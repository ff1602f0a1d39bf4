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
            foreach (var pair in this)
            {
                // Each value is mixed with its own key, so values swapped between keys change the
                // hash. A null value would fail here unless GetKnuthHash handles null.
                hash += pair.Key.GetKnuthHash() ^ (pair.Value.GetKnuthHash() * 31);
            }
            return hash;
        }
    }
}
