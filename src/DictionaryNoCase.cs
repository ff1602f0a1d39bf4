/*
 * Dictionary keyed by strings under StringExtensions.StringComparerNoCase, so keys that match
 * under that comparer share one entry. UpdateValues brings it in line with a new set of values: it
 * adds values whose key is missing and removes entries whose key no longer appears, calling the
 * optional add and remove callbacks for each.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    [Serializable]
    public class DictionaryNoCase<TValue> : Dictionary<String, TValue>
    {
        public DictionaryNoCase() : base(StringExtensions.StringComparerNoCase) { }

        protected DictionaryNoCase(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }

        public DictionaryNoCase(Int32 capacity) : base(capacity, StringExtensions.StringComparerNoCase) { }

        public DictionaryNoCase(IDictionary<String, TValue> dictionary) : base(dictionary, StringExtensions.StringComparerNoCase) { }

        /// <summary>
        /// Returns defaultValue instead of throwing when the key is absent; a null key still throws
        /// from TryGetValue.
        /// </summary>
        public TValue GetValue(String key, TValue defaultValue = default(TValue)) => this.TryGetValue(key, out var value) ? value : defaultValue;

        public void UpdateValues(IEnumerable<TValue> values, Func<TValue, String> keyFunc, Action<TValue> addAction, Action<TValue> removeAction)
        {
            values.CheckNullArgument(nameof(values));
            keyFunc.CheckNullArgument(nameof(keyFunc));

            // New values
            foreach (var value in values)
            {
                var key = keyFunc.Invoke(value);
                // An existing entry is kept as it is even if the new value differs. When values
                // holds several items with one key, only the first is added.
                if (this.ContainsKey(key) == false)
                {
                    this[key] = value;
                    addAction?.Invoke(value);
                }
            }

            // Old values
            var removedKeys = new List<String>();
            // Keys to drop are collected first, because removing entries while enumerating Keys
            // would throw.
            foreach (var key in this.Keys)
            {
                if (values.Any(value => keyFunc.Invoke(value).EqualsNoCase(key)) == false)
                {
                    removedKeys.Add(key);
                }
            }
            foreach (var key in removedKeys)
            {
                if (this.TryGetValueSafe(key, out var value))
                {
                    this.Remove(key);
                    removeAction?.Invoke(value);
                }
            }
        }
    }
}
