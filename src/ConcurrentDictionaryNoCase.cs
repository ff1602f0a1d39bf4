/*
 * A ConcurrentDictionary keyed by strings, whose constructors all pass
 * StringExtensions.StringComparerNoCase as the key comparer. The copying constructor throws
 * ArgumentException when two source keys are equal under that comparer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Zalbevan
{
    public class ConcurrentDictionaryNoCase<TValue> : ConcurrentDictionary<String, TValue>
    {
        public ConcurrentDictionaryNoCase()
            : base(StringExtensions.StringComparerNoCase)
        {
        }

        public ConcurrentDictionaryNoCase(Int32 concurrencyLevel, Int32 capacity)
            : base(concurrencyLevel, capacity, StringExtensions.StringComparerNoCase)
        {
        }

        public ConcurrentDictionaryNoCase(IDictionary<String, TValue> dictionary)
            : base(dictionary, StringExtensions.StringComparerNoCase)
        {
        }
    }
}
