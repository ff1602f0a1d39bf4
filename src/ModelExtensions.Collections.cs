namespace Zalbevan
{
   using System;
   using System.Collections.Generic;
   using System.Collections.Concurrent;
   using System.Linq;

   /// <summary>
   /// Every helper treats a null collection as empty or as a no-op instead of throwing, except
   /// Swap, ToDictionary, IsEqualTo and IsEqualToNoCase, which dereference their arguments.
   /// </summary>
   public static class GenericCollectionExtensions
   {
      /// <summary>
      ///  Adds the specified range.
      /// </summary>
      /// <typeparam name="TKey">The type of the key.</typeparam>
      /// <typeparam name="TValue">The type of the value.</typeparam>
      /// <param name="targetDictionary">The target dictionary.</param>
      /// <param name="sourceDictionary">The source dictionary.</param>
      public static void AddRange<TKey, TValue>(this Dictionary<TKey, TValue> targetDictionary, IReadOnlyDictionary<TKey, TValue> sourceDictionary)
      {
         // A null source or target makes this a silent no-op, so callers cannot tell it from an
         // empty copy.
         if (targetDictionary == null || sourceDictionary == null)
         {
            return;
         }

         foreach (var kvp in sourceDictionary)
         {
            // The indexer overwrites existing keys, so the source wins on duplicates and no
            // ArgumentException is raised.
            targetDictionary[kvp.Key] = kvp.Value;
         }
      }

      /// <summary>
      ///  Adds the specified items.
      /// </summary>
      /// <typeparam name="TValue">The type of the value.</typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="items">The items.</param>
      /// <param name="keyFunction">The key function.</param>
      public static void AddRange<TValue>(this Dictionary<string, TValue> dictionary, IEnumerable<TValue> items, Func<TValue, string> keyFunction)
      {
         // A null keyFunction is not checked and throws on the first item, but an empty items
         // sequence never calls it.
         if (dictionary == null || items == null)
         {
            return;
         }

         foreach (var item in items)
         {
            var key = keyFunction(item);
            // If two items map to the same key, the later item replaces the earlier one; a null
            // key throws from the dictionary.
            dictionary[key] = item;
         }
      }

      /// <summary>
      ///  Removes the specified range.
      /// </summary>
      /// <typeparam name="TValue">The type of the value.</typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="keys">The keys.</param>
      public static int RemoveRange<TValue>(this Dictionary<string, TValue> dictionary, List<string> keys)
      {
         // The count only includes keys that were actually present, so duplicate or missing keys
         // in the list do not inflate it.
         var count = 0;

         if (dictionary != null && keys != null)
         {
            foreach (var key in keys)
            {
               var removed = dictionary.Remove(key);
               if (removed)
               {
                  count++;
               }
            }
         }
         return count;
      }

      /// <summary>
      /// Removes all the items from an <see cref="IDictionary{TKey, TValue}"/> that match the conditions defined by the
      /// specified predicate.
      /// </summary>
      /// <typeparam name="TKey">The type of the keys.</typeparam>
      /// <typeparam name="TValue">The type of the values.</typeparam>
      /// <param name="dictionary">The dictionary from which to remove items.</param>
      /// <param name="predicate">The delegate that defines the conditions of the items to remove.</param>
      /// <returns>The number of items that were removed from the collection.
      ///     The method returns zero if no items in the collection meet the criteria
      ///     defined by the <paramref name="predicate"/> delegate.</returns>
      public static int RemoveAll<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, bool> predicate)
      {
         if (dictionary == null)
         {
            return 0;
         }

         // The matches are materialized first, because removing entries while enumerating the
         // dictionary would invalidate the enumerator.
         var itemsToRemove = dictionary.Where(pair => predicate(pair)).ToList();

         var removed = 0;
         foreach (var item in itemsToRemove)
         {
            // Remove(KeyValuePair) uses the ICollection overload, which also requires the value to
            // match, so the count can be below the match count.
            var successful = dictionary.Remove(item);
            if (successful)
            {
               removed++;
            }
         }

         return removed;
      }

      /// <summary>
      /// Sorts specified dictionary by keys.
      /// </summary>
      /// <typeparam name="TKey">The type of the keys.</typeparam>
      /// <typeparam name="TValue">The type of the values.</typeparam>
      /// <param name="dictionary">The dictionary.</param>
      public static void Sort<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
      {
         if (dictionary == null)
         {
            return;
         }

         // SortedDictionary orders the entries by the default comparer for TKey and throws if the
         // keys are not comparable.
         var sortedDictionary = new SortedDictionary<TKey, TValue>(dictionary);

         // Refilling after Clear relies on Dictionary keeping insertion order when no removals
         // happen afterwards; the type does not guarantee this.
         dictionary.Clear();

         foreach (var pair in sortedDictionary)
         {
            dictionary[pair.Key]=pair.Value;
         }
      }

      /// <summary>
      /// Executes the foreach action for each item in dictionary.
      /// </summary>
      /// <typeparam name="TKey">The type of the keys.</typeparam>
      /// <typeparam name="TValue">The type of the values.</typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="foreachAction">The foreach action.</param>
      public static void ForEach<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Action<TKey, TValue> foreachAction)
      {
         if (dictionary == null)
         {
            return;
         }

         foreach (var pair in dictionary)
         {
            // Changing the dictionary inside the action invalidates the enumerator and throws
            // InvalidOperationException.
            foreachAction(pair.Key, pair.Value);
         }
      }

      /// <summary>
      /// Attempts to get the value associated with the specified key from the dictionary, overrides the <c>TryGetValue</c> method in case the dictionary is null or key is null .
      /// </summary>
      /// <typeparam name="TKey">The type of the keys in the dictionary.</typeparam>
      /// <typeparam name="TValue">The type of the values in the dictionary.</typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="key">The key.</param>
      /// <param name="value">The value or default value if not found.</param>
      /// <returns><c>true</c> if key found in dictionary, otherwise <c>false</c>.<c>false</c>If dictionary or key are null.</returns>
      public static bool TryGetValueSafe<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, out TValue value)
      {
         // The key == null test is false for value-type keys, so only reference or nullable keys
         // take this path.
         if (dictionary == null || key == null)
         {
            value = default;
            return false;
         }

         return dictionary.TryGetValue(key, out value);
      }

      /// <summary>
      /// Gets the value associated with the specified key from the dictionary.
      /// </summary>
      /// <typeparam name="TKey">The type of the keys in the dictionary.</typeparam>
      /// <typeparam name="TValue">The type of the values in the dictionary.</typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="key">The key.</param>
      /// <param name="defaultValue">The default value.</param>
      /// <returns>The value associated with the key, or the default value (if supplied), or the <i>default</i> value, if none.</returns>
      public static TValue GetValueSafe<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
      {
         // Returns defaultValue both when the key is missing and when the dictionary or key is
         // null.
         return dictionary.TryGetValueSafe(key, out var value) ? value : defaultValue;
      }

      /// <summary>
      /// Finds the index of the first item that matches; a null list finds nothing.
      /// </summary>
      public static bool TryGetIndexOf<T>(this List<T> list, Func<T, bool> predicate, out int index)
      {
         index = list?.FindIndex(item => predicate(item)) ?? -1;
         return index >= 0;
      }

      /// <summary>
      /// Compare two dictionaries if they have the same items.
      /// </summary>
      /// <typeparam name="TKey">The type of the keys.</typeparam>
      /// <typeparam name="TValue">The type of the values.</typeparam>
      /// <param name="x">The first dictionary.</param>
      /// <param name="y">The second dictionary.</param>
      /// <returns><c>true</c> if the first dictionary is the same as the second one.</returns>
      public static bool IsSameAs<TKey, TValue>(this IDictionary<TKey, TValue> x, IDictionary<TKey, TValue> y)
      {
         if (x == null && y == null)
         {
            // both null is considered same
            return true;
         }

         // If execution reaches the Count comparison, both dictionaries are non-null, because
         // one-sided nulls short-circuit earlier.
         if ((x == null && y != null) || (x != null && y == null) || (x.Count != y.Count))
         {
            // null vs not null are different
            // if item count is different dictionaries cannot be the same
            return false;
         }

         // Once the counts are equal, this check only catches keys that differ, such as
         // dictionaries whose comparers treat keys differently.
         if (x.Keys.Except(y.Keys).Any() || y.Keys.Except(x.Keys).Any())
         {
            // differs in keys
            return false;
         }

         foreach (var pair in x)
         {
            var value = pair.Value;

            // The static Equals lets a null value in either dictionary compare instead of throwing.
            if (!object.Equals(value, y[pair.Key]))
            {
               // items are different
               return false;
            }
         }

         return true;
      }

      /// <summary>Converts a read only dictionary to a standard dictionary.</summary>
      /// <typeparam name="TKey">The type of the key.</typeparam>
      /// <typeparam name="TValue">The type of the value.</typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <returns>A dictionary.</returns>
      public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary)
      {
         // Because the extension method takes IReadOnlyDictionary, this resolves to the LINQ
         // ToDictionary overload with two selectors, not to a recursive call.
         return dictionary.ToDictionary(pair => pair.Key, pair => pair.Value);
      }

      /// <summary>
      /// Attempts to get the value associated with the specified key from the concurrent dictionary, overrides the <c>TryGetValue</c> method in case the dictionary is null or key is null .
      /// </summary>
      /// <typeparam name="TKey">The type of the keys in the dictionary.</typeparam>
      /// <typeparam name="TValue">The type of the values in the dictionary.</typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="key">The key.</param>
      /// <param name="value">The value or default value if not found.</param>
      /// <returns><c>true</c> if key found in dictionary, otherwise <c>false</c>.<c>false</c>If dictionary or key are null.</returns>
      public static bool TryGetValueSafe<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key, out TValue value)
      {
         if (dictionary == null || key == null)
         {
            value = default;
            return false;
         }

         return dictionary.TryGetValue(key, out value);
      }

      /// <summary>
      ///  Checks if null or empty.
      /// </summary>
      /// <typeparam name="T">The type of the list.</typeparam>
      /// <param name="list">The list.</param>
      /// <returns><c>true</c> if the list is <c>null</c> or empty; otherwise <c>false</c>.</returns>
      public static bool IsNullOrEmpty<T>(this List<T> list)
      {
         return list == null || list.Count == 0;
      }

      /// <summary>
      /// Returns an array of specified list or an empty array if the list is null.
      /// </summary>
      /// <typeparam name="T">The type of the list.</typeparam>
      /// <param name="list">The list.</param>
      /// <returns>Either the array of the list or an empty array if the list is null.</returns>
      public static T[] ToArrayOrEmpty<T>(this List<T> list)
      {
         return list?.ToArray() ?? Array.Empty<T>();
      }

      /// <summary>
      /// Inserts the item at the specified index or adds it to the end of the list.
      /// </summary>
      /// <typeparam name="T">The type of the list.</typeparam>
      /// <param name="list">The list.</param>
      /// <param name="index">The index.</param>
      /// <param name="item">The item.</param>
      public static void InsertOrAdd<T>(this List<T> list, int index, T item)
      {
         if (list == null)
         {
            return;
         }

         // A negative index appends instead of throwing, the same as an index past the end.
         if (index < 0)
         {
            list.Add(item);
            return;
         }

         if (index < list.Count)
         {
            list.Insert(index, item);
         }
         else
         {
            list.Add(item);
         }
      }

      /// <summary>
      /// Swaps index1 and index2
      /// </summary>
      /// <typeparam name="T">The type of the list.</typeparam>
      /// <param name="list">The list.</param>
      /// <param name="index1">The first index.</param>
      /// <param name="index2">The second index.</param>
      public static void Swap<T>(this List<T> list, int index1, int index2)
      {
         // Out-of-range indexes are not checked and throw ArgumentOutOfRangeException from the
         // list indexer.
         list.CheckNullArgument(nameof(list));

         var tmp = list[index1];
         list[index1] = list[index2];
         list[index2] = tmp;
      }

      /// <summary>Validates that the given index in list is valid and gets the value.</summary>
      /// <param name="list">The list.</param>
      /// <param name="index">The index.</param>
      /// <param name="value">if value is valid.</param>
      /// <typeparam name="T">The type of the list.</typeparam>
      public static bool TryGetValue<T>(this List<T> list, int index, out T value)
      {
         // Gives false for a null list or any out-of-range index, so callers never see an
         // exception.
         if (list != null && 0 <= index && index < list.Count)
         {
            value = list[index];
            return true;
         }

         value = default;
         return false;
      }

      /// <summary>
      /// Validates that the given index in list is valid and gets the value or default value if the index is not valid.
      /// </summary>
      /// <param name="list">The list.</param>
      /// <param name="index">The index.</param>
      /// <param name="defaultValue">The default value if the index is not valid.</param>
      /// <typeparam name="T">The type of the list.</typeparam>
      /// <returns>The value or default value if the index is not valid.</returns>
      public static T GetValue<T>(this List<T> list, int index, T defaultValue)
      {
         return list.TryGetValue(index, out var value) ? value : defaultValue;
      }

      /// <summary>
      /// Checks if specified list contains specified string (case-insensitive).
      /// </summary>
      /// <param name="stringList">The string list to be checked.</param>
      /// <param name="stringToFind">The string to be found.</param>
      /// <returns><c>true</c> if stringToFind is found in stringList; otherwise <c>false</c>>.</returns>
      public static bool ContainsNoCase(this List<string> stringList, string stringToFind)
      {
         return stringList != null && stringList.Contains(stringToFind, StringComparer.OrdinalIgnoreCase);
      }

      /// <summary>
      ///  Removes exactly the specified string (case insensitive) from the list.
      /// </summary>
      /// <param name="stringList">The string list to be checked.</param>
      /// <param name="stringToFind">The string to be removed.</param>
      /// <returns>The number of removed strings.</returns>
      public static int RemoveNoCase(this List<string> stringList, string stringToFind)
      {
         // A null entry in the list is passed to EqualsNoCase as the receiver, so its handling
         // depends on that method.
         return stringList?.RemoveAll(s => s.EqualsNoCase(stringToFind)) ?? 0;
      }

      /// <summary>
      ///  Finds specified string (case insensitive) from the list and returns first index.
      /// </summary>
      /// <param name="stringList">The string list to be checked.</param>
      /// <param name="stringToFind">The string to be found.</param>
      /// <returns>Index of found string or -1 if not found</returns>
      public static int IndexOfNoCase(this List<string> stringList, string stringToFind)
      {
         // Gives -1 both for a null list and for no match.
         return stringList?.FindIndex(s => s.EqualsNoCase(stringToFind)) ?? -1;
      }

      /// <summary>
      /// Checks if specified list contains specified string exactly (case-insensitive).
      /// </summary>
      /// <param name="stringList">The string list to be checked.</param>
      /// <param name="stringToFind">The string to be found.</param>
      /// <returns><c>true</c> if stringToFind is found in stringList; otherwise <c>false</c>>.</returns>
      public static bool ExistsNoCase(this List<string> stringList, string stringToFind)
      {
         return stringList.IndexOfNoCase(stringToFind) >= 0;
      }

      /// <summary>
      /// Adds the specified string exactly (case sensitive) in the list if not yet exists.
      /// </summary>
      /// <param name="stringList">The string list to be checked.</param>
      /// <param name="stringToAdd">The string to be added.</param>
      /// <returns><c>true</c> if stringToAdd was added to stringList; otherwise <c>false</c>.</returns>
      public static bool AddUnique(this List<string> stringList, string stringToAdd)
      {
         // A null list yields true through ??, so the method returns false without adding
         // anything.
         if (stringList?.Contains(stringToAdd) ?? true)
         {
            return false;
         }

         stringList.Add(stringToAdd);

         return true;
      }

      /// <summary>
      /// Adds the specified string (case insensitive) in the list if not yet exists.
      /// </summary>
      /// <param name="stringList">The string list to be checked.</param>
      /// <param name="stringToAdd">The string to be added.</param>
      /// <returns><c>true</c> if stringToAdd was added to stringList; otherwise <c>false</c>.</returns>
      public static bool AddUniqueNoCase(this List<string> stringList, string stringToAdd)
      {
         // A null list returns false without adding anything, as in AddUnique.
         if (stringList == null || stringList.ContainsNoCase(stringToAdd))
         {
            return false;
         }

         stringList.Add(stringToAdd);

         return true;
      }

      /// <summary>
      /// Adds the specified string exactly (case sensitive) in the list if not yet exists.
      /// </summary>
      /// <param name="stringList">The string list to be checked.</param>
      /// <param name="stringsToAdd">The string to be added.</param>
      /// <returns>The number of strings added successfully</returns>
      public static int AddRangeUnique(this List<string> stringList, IEnumerable<string> stringsToAdd)
      {
         if (stringsToAdd == null)
         {
            return 0;
         }

         var numAdded = 0;

         foreach (var stringToAdd in stringsToAdd)
         {
            // Uniqueness is also checked against strings added earlier in this call, so duplicates
            // inside stringsToAdd are counted once.
            if (stringList.AddUnique(stringToAdd))
            {
               numAdded++;
            }
         }

         return numAdded;
      }

      /// <summary>
      /// Adds the specified string exactly (case insensitive) in the list if not yet exists.
      /// </summary>
      /// <param name="stringList">The string list to be checked.</param>
      /// <param name="stringsToAdd">The string to be added.</param>
      /// <returns>The number of strings added successfully</returns>
      public static int AddRangeUniqueNoCase(this List<string> stringList, IEnumerable<string> stringsToAdd)
      {
         if (stringsToAdd == null)
         {
            return 0;
         }

         var numAdded = 0;

         foreach (var stringToAdd in stringsToAdd)
         {
            if (stringList.AddUniqueNoCase(stringToAdd))
            {
               numAdded++;
            }
         }

         return numAdded;
      }

      /// <summary>
      /// Compares two case sensitive string lists for equality.
      /// </summary>
      /// <param name="list1">First string list</param>
      /// <param name="list2">Second string list.</param>
      /// <returns><c>true</c> if both lists are same; otherwise <c>false</c></returns>
      public static bool IsEqualTo(this IEnumerable<string> list1, IEnumerable<string> list2)
      {
         // Except compares the lists as sets, so duplicates and order are ignored: ["a","a","b"]
         // equals ["b","a"].
         var x = list1.Except(list2);
         var y = list2.Except(list1);
         return !x.Any() && !y.Any();
      }

      /// <summary>
      /// Compares two case insensitive string lists for equality.
      /// </summary>
      /// <param name="list1">First string list</param>
      /// <param name="list2">Second string list.</param>
      /// <returns><c>true</c> if both lists are same; otherwise <c>false</c></returns>
      public static bool IsEqualToNoCase(this IEnumerable<string> list1, IEnumerable<string> list2)
      {
         var x = list1.Except(list2, StringExtensions.StringComparerNoCase);
         var y = list2.Except(list1, StringExtensions.StringComparerNoCase);
         return !x.Any() && !y.Any();
      }
   }
}
