/*
 * Null-tolerant helpers over arrays: appending from a list, bounds-checked reads, swapping,
 * filling, filtering and searching. Most treat a null array as empty or return a default instead
 * of throwing. Swap and AddRange pass the array to CheckNullArgument, and so does
 * CheckNullOrEmptyArgument.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalbevan
{
    public static class ArrayExtensions
    {
        public static T[] AddRange<T>(this T[] array, List<T> list) => array.AddRange(list, list?.Count ?? 0);

        /// <summary>
        /// Array.Resize replaces the reference, so callers must keep the returned array, because
        /// the one passed in keeps its old length. numberOfItemsToAdd must not exceed list.Count,
        /// since list[0] to list[n-1] are copied. The emptiness check runs before the null check,
        /// so a null array with an empty list comes back as null.
        /// </summary>
        public static T[] AddRange<T>(this T[] array, List<T> list, Int32 numberOfItemsToAdd)
        {
            if (list.IsNullOrEmpty() || numberOfItemsToAdd <= 0)
            {
                return array;
            }

            _ = array.CheckNullArgument(nameof(array));

            var len = array.Length;
            Array.Resize(ref array, array.Length + numberOfItemsToAdd);

            // Add the items to the end of the list
            for (var i = 0; i < numberOfItemsToAdd; i++)
            {
                array[len] = list[i];
                len++;
            }

            return array;
        }

        public static Boolean IsNullOrEmpty<T>(this T[] array) => (array == null) || (array.Length == 0);

        public static T[] EnsureEmpty<T>(this T[] array) => array ?? Array.Empty<T>();

        public static Boolean TryGetItem<T>(this T[] array, Int32 index, out T item)
        {
            if ((array == null) || (index < 0) || (index >= array.Length))
            {
                item = default;
                return false;
            }

            item = array[index];
            return true;
        }

        public static T GetItem<T>(this T[] array, Int32 index) => array.TryGetItem(index, out var item) ? item : default;

        public static void Swap<T>(this T[] bytes, Int32 index1, Int32 index2)
        {
            _ = bytes.CheckNullArgument(nameof(bytes));

            var temp = bytes[index1];
            bytes[index1] = bytes[index2];
            bytes[index2] = temp;
        }

        /// <summary>
        /// Builds a new array of the elements the condition rejects and leaves the source array as
        /// it was.
        /// </summary>
        public static T[] RemoveAll<T>(this T[] array, Func<T, Boolean> condition) => array.Where(e => !condition(e)).ToArray();

        public static T[] Fill<T>(this T[] array, T value)
        {
            // When array is null, array?.Length is null and the comparison is false, so the loop
            // never runs and null is returned.
            for (var i = 0; i < array?.Length; i++)
            {
                array[i] = value;
            }

            return array;
        }

        public static T[] CheckNullOrEmptyArgument<T>(this T[] value, String parameterName) =>
            ! value.CheckNullArgument(parameterName).IsNullOrEmpty() ? value : throw new ArgumentException($"Parameter '{parameterName}' cannot be empty", parameterName);

        public static Boolean ContainsNoCase(this String[] array, String stringToFind) => array.IndexOfNoCase(stringToFind) >= 0;

        public static Int32 IndexOfNoCase(this String[] array, String stringToFind) => array == null ? -1 : Array.FindIndex(array, s => s.EqualsNoCase(stringToFind));

        public static Int32 IndexOf<T>(this T[] array, Func<T, Boolean> predicate) => array == null ? -1 : Array.FindIndex(array, e => predicate(e));
    }
}
