/*
 * Packs up to four strings into one text joined by "___" and splits it back apart. Escape swaps
 * any "___" inside a part, and an underscore at a part's start or end, for marker sequences so the
 * joined text splits cleanly. Unescape restores them after splitting. The GetString overloads drop
 * trailing empty arguments before joining, and the constructor parses a joined text into String1
 * to String4 and a part count.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zalbevan
{
    public class CombinedString
    {
        public const String Separator = "___";

        public const String SeparatorReplacement = "#¤%&+?";

        public const String UnderscoreReplacement = "#¤%&+!";

        public String String1 { get; }

        public String String2 { get; }

        public String String3 { get; }

        public String String4 { get; }

        /// <summary>
        /// Stays 0 when the constructor gets null or empty input.
        /// </summary>
        public Int32 PartsCount { get; } = 0;

        public CombinedString(String actionString)
            : this(actionString, false)
        {
        }

        public CombinedString(String actionString, Boolean allowEmptyParts)
        {
            if (String.IsNullOrEmpty(actionString))
            {
                return;
            }

            // Parts after the fourth are split off but never stored.
            var parts = actionString.Split(Separator);

            this.String1 = Unescape(parts, 0);
            this.String2 = Unescape(parts, 1);
            this.String3 = Unescape(parts, 2);
            this.String4 = Unescape(parts, 3);

            // With empty parts allowed, the count is the raw split length, which may exceed four.
            // Otherwise it is the position of the last non-empty part among the first four:
            // "a______c" splits into "a", "", "c" and gives 3, with String2 null.
            if (allowEmptyParts)
            {
                this.PartsCount = parts.Length;
            }
            else
            {
                this.PartsCount = this.String4 != null
                                      ? 4
                                      : this.String3 != null
                                          ? 3
                                          : this.String2 != null
                                              ? 2
                                              : this.String1 != null
                                                  ? 1
                                                  : 0;
            }
        }

        /// <summary>
        /// Only trailing empty arguments are dropped, so GetString("a", "", "c") still yields
        /// "a______c" with an empty middle part.
        /// </summary>
        public static String GetString(String string1, String string2)
            => String.IsNullOrEmpty(string2)
                   ? Escape(string1)
                   : Combine(string1, string2);

        public static String GetString(String string1, String string2, String string3)
            => String.IsNullOrEmpty(string3)
                   ? GetString(string1, string2)
                   : Combine(string1, string2, string3);

        public static String GetString(String string1, String string2, String string3, String string4)
            => String.IsNullOrEmpty(string4)
                   ? GetString(string1, string2, string3)
                   : Combine(string1, string2, string3, string4);

        public static String Combine(params String[] substrings)
            => String.Join(Separator, substrings.Select(s => Escape(s)));

        /// <summary>
        /// An underscore at either end would merge with the separator beside it, so it is replaced
        /// as well.
        /// </summary>
        private static String Escape(String text)
            => text == null ? null : Regex.Replace(text.Replace(Separator, SeparatorReplacement), "^_|_$", UnderscoreReplacement);

        private static String Unescape(String text)
            => text?.Replace(SeparatorReplacement, Separator).Replace(UnderscoreReplacement, "_");

        /// <summary>
        /// Returns null both for an index past the end and for a part that is empty after
        /// unescaping.
        /// </summary>
        private static String Unescape(String[] substrings, Int32 index)
            => substrings == null || substrings.Length <= index
                   ? null
                   : Unescape(substrings[index]) is String s && !String.IsNullOrEmpty(s)
                       ? s
                       : null;
    }
}
