/*
 * String extension helpers for case-insensitive and exact comparisons, splitting, parsing,
 * formatting, display-name building, hex conversion, query-string parsing and single-group regex
 * matching. Many helpers hand back the input, null, false, zero or an empty result on null or
 * empty text rather than throwing. Failures in formatting, hex decoding, query parsing and regex
 * matching are reported through Tracer and turned into null, false or empty results. The class
 * keeps no mutable state: only the comparison constants, a comparer and the invariant culture are
 * shared. The command-line splitter drives a private character splitter with a closure that
 * carries quote state across characters.
 */
namespace Zalbevan
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;

    public static class StringExtensions
    {
        /// <summary>
        /// Public settings for callers who want the same invariant comparisons that the NoCase and
        /// Exactly methods below spell out inline.
        /// </summary>
        public const StringComparison StringComparisonNoCase = StringComparison.InvariantCultureIgnoreCase;
        public const StringComparison StringComparisonExactly = StringComparison.InvariantCulture;

        public static readonly StringComparer StringComparerNoCase = StringComparer.InvariantCultureIgnoreCase;
        /// <summary>
        /// Passed as the format provider by every Format overload, so numbers and dates come out
        /// the same whatever the machine's culture.
        /// </summary>
        public static readonly CultureInfo CultureInfo = CultureInfo.InvariantCulture;

        public static bool IsNullOrEmpty(this String text) => String.IsNullOrEmpty(text);                               // For performance and convenience
        /// <summary>
        /// Ordinal, case-sensitive character search; null text gives false instead of throwing.
        /// </summary>
        public static bool Contains(this String text, Char c) => (text != null) && (text.IndexOf(c) >= 0);              // Honors case sensitive comparison

        // Comparisons
        public static bool ContainsNoCase(this String text, Char c) => text.Contains(c.ToLower()) || text.Contains(c.ToUpper());
        /// <summary>
        /// Null on either side gives false, while an empty value is found at index 0 of any
        /// non-null text, so "abc".ContainsNoCase("") is true.
        /// </summary>
        public static bool ContainsNoCase(this String text, String value) => (text != null) && (value != null) && (text.IndexOf(value, StringComparison.InvariantCultureIgnoreCase) >= 0);
        /// <summary>
        /// Two nulls count as equal, and a null against any string, even an empty one, does not.
        /// </summary>
        public static bool EqualsNoCase(this String @this, String that) => ((@this == null) && (that == null)) || ((@this != null) && (that != null) && @this.Equals(that, StringComparison.InvariantCultureIgnoreCase));
        public static bool EqualsExactly(this String @this, String that) => ((@this == null) && (that == null)) || ((@this != null) && (that != null) && @this.Equals(that, StringComparison.InvariantCulture));
        /// <summary>
        /// Compares the first char ordinally, so case matters; null or empty text gives false.
        /// </summary>
        public static bool StartsWith(this String text, Char c) => !String.IsNullOrEmpty(text) && (text[0] == c);
        public static bool StartsWithNoCase(this String text, String value) => (text != null) && (value != null) && text.StartsWith(value, StringComparison.InvariantCultureIgnoreCase);
        public static bool StartsWithExactly(this String text, String value) => (text != null) && (value != null) && text.StartsWith(value, StringComparison.InvariantCulture);
        public static bool EndsWith(this String text, Char c) => (text != null) && (text.Length > 0) && (text[text.Length - 1] == c);
        public static bool EndsWithNoCase(this String text, String value) => (text != null) && (value != null) && text.EndsWith(value, StringComparison.InvariantCultureIgnoreCase);
        public static bool EndsWithExactly(this String text, String value) => (text != null) && (value != null) && text.EndsWith(value, StringComparison.InvariantCulture);
        /// <summary>
        /// The old value is regex-escaped so it matches literally, and each '$' in the new value is
        /// doubled so a replacement like "$1" is inserted as written. An empty old value matches at
        /// every position, so "ab" with "" and "-" gives "-a-b-".
        /// </summary>
        public static String ReplaceNoCase(this String text, String oldValue, String newValue) => ((text == null) || (oldValue == null) || (newValue == null)) ? text : Regex.Replace(text, Regex.Escape(oldValue), newValue.Replace("$", "$$"), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        /// <summary>
        /// String.Replace compares ordinally here, and an empty oldValue makes it throw
        /// ArgumentException; only nulls return text unchanged.
        /// </summary>
        public static String ReplaceExactly(this String text, String oldValue, String newValue) => ((text == null) || (oldValue == null) || (newValue == null)) ? text : text.Replace(oldValue, newValue);
        /// <summary>
        /// The char is wrapped in a one-character string so the string overload does the
        /// culture-aware search.
        /// </summary>
        public static Int32 IndexOfNoCase(this String text, Char value) => IndexOfNoCase(text, new String(value, 1));
        public static Int32 IndexOfNoCase(this String text, String value) => ((text != null) && (value != null)) ? text.IndexOf(value, StringComparison.InvariantCultureIgnoreCase) : -1;
        /// <summary>
        /// A startIndex outside the text makes IndexOf throw ArgumentOutOfRangeException; the null
        /// check does not cover it.
        /// </summary>
        public static Int32 IndexOfNoCase(this String text, String value, Int32 startIndex) => ((text != null) && (value != null)) ? text.IndexOf(value, startIndex, StringComparison.InvariantCultureIgnoreCase) : -1;
        /// <summary>
        /// Removes one matching suffix only: "filefile" trimmed by "FILE" gives "file". Null or
        /// empty input returns text as is.
        /// </summary>
        public static String TrimEndNoCase(this String text, String textToTrim) => IsNullOrEmpty(text) || IsNullOrEmpty(textToTrim) || !text.EndsWith(textToTrim, StringComparison.InvariantCultureIgnoreCase) ? text : text.Substring(0, text.Length - textToTrim.Length);
        public static String TrimEndExactly(this String text, String textToTrim) => IsNullOrEmpty(text) || IsNullOrEmpty(textToTrim) || !text.EndsWith(textToTrim, StringComparison.InvariantCulture) ? text : text.Substring(0, text.Length - textToTrim.Length);
        /// <summary>
        /// Negative or over-long limits return text unchanged; "abcdef" with 3 gives "abc", and 6
        /// gives the whole string.
        /// </summary>
        public static String Truncate(this String text, Int32 maxLength) => IsNullOrEmpty(text) || (maxLength < 0) || (maxLength > text.Length) ? text : text.Substring(0, maxLength);
        public static Int32 CompareToNoCase(this String @this, String that) => CompareTo(@this, that, StringComparison.InvariantCultureIgnoreCase);
        public static Int32 CompareToExactly(this String @this, String that) => CompareTo(@this, that, StringComparison.InvariantCulture);
        /// <summary>
        /// Null sorts before any non-null string and two nulls compare equal, so sorting never
        /// throws on nulls.
        /// </summary>
        private static Int32 CompareTo(this String @this, String that, StringComparison comparisonType) => @this == null ? that == null ? 0 : -1 : that == null ? 1 : String.Compare(@this, that, comparisonType);

        // Casting
        public static String ToLowerSafe(this String @this) => @this?.ToLowerInvariant();               // Return null is string is null (normal ToLower extension will thow)
        public static String ToUpperSafe(this String @this) => @this?.ToUpperInvariant();               // Return null is string is null (normal ToUpper extension will thow)

        // Splitting
        public static String[] Split(this String text, Char separator, StringSplitOptions stringSplitOptions) => text?.Split(new[] { separator }, stringSplitOptions);
        /// <summary>
        /// Null text gives null instead of throwing, as does the char overload above.
        /// </summary>
        public static String[] Split(this String text, String separator, StringSplitOptions stringSplitOptions) => text?.Split(new[] { separator }, stringSplitOptions);
        public static String[] Split(this String text, String separator) => text == null ? null : Split(text, separator, StringSplitOptions.None);
        /// <summary>
        /// Goes through SplitCsv, so each line is trimmed and blank lines vanish: "a\r\n\r\n b"
        /// gives ["a", "b"].
        /// </summary>
        public static String[] SplitLines(this String text) => SplitCsv(text, '\r', '\n');

        // In order to support extented combined glyphs (e.g. surrogate pairs plust modifiers (swap colors, light and dark skin tones, etc.)
        public static IEnumerable<Int32> GetUnicodeCodePoints(this String text)
        {
            // Decompose the string into either char or surrogate pair (C# internally stores everything as UTF-16)
            for (var charPosition = 0; charPosition < text?.Length; charPosition++)
            {
                // Combines a high and low surrogate into one code point; a lone surrogate makes
                // ConvertToUtf32 throw ArgumentException.
                var c = Char.ConvertToUtf32(text, charPosition);
                if (c > 0xffff)
                {
                    // Skips the low surrogate that was just consumed, so U+1F600 stored as two
                    // chars yields the single value 0x1F600.
                    charPosition++;
                }

                // Each code point is yielded on its own, so a base emoji and a following skin tone
                // modifier come out as two values.
                yield return c;
            }
        }

        public static String RemoveNonPrintableCharacters(this String text, String replacementText = "")
        {
            // \p{C} covers control, format, private-use, surrogate and unassigned characters; each
            // run is replaced once, so "a\r\nb" with " " gives "a b".
            return String.IsNullOrEmpty(text) ? text : Regex.Replace(text, @"\p{C}+", replacementText);
        }
        public static String ReplaceNewLineWithSpaces(this String text)
        {
            // string new\nline will return new line as a command, need to replace newline with a space
            return IsNullOrEmpty(text) ? text : text.Replace(@"\r\n", " ").Replace(@"\n", " ").Replace(@"\r", " ");
        }
        /// <summary>
        /// Counts by ordinal char equality, so case and culture play no part; null or empty text
        /// gives 0.
        /// </summary>
        public static Int32 GetCharacterCount(this String text, Char characterToCount)
        {
            if (IsNullOrEmpty(text))
            {
                return 0;
            }

            var count = 0;
            foreach (var c in text)
            {
                if (c == characterToCount)
                {
                    count++;
                }
            }
            return count;
        }
        public static UInt64 GetKnuthHash(this String text)
        {
            // No safety checking since does not accesss elements by index
            text.CheckNullArgument(nameof(text));
            // Hashing the UTF-8 bytes makes the result independent of culture and of .NET's UTF-16
            // layout; the byte array overload does the hashing.
            var bytes = Encoding.UTF8.GetBytes(text);
            var hash = bytes.GetKnuthHash();

            return hash;
        }
        public static String CheckNullOrEmptyArgument(this String value, String parameterName)
        {
            // Null and empty both raise ArgumentException naming the parameter; otherwise the
            // value is returned so the check can be chained into an assignment.
            return string.IsNullOrEmpty(value) ? throw new ArgumentException($"Parameter '{parameterName}' cannot be null or empty", parameterName) : value;
        }
        public static String Reverse(this String value)
        {
            return string.Join("", GetTextElements(value).Reverse().ToArray());
        }
        private static IEnumerable<String> GetTextElements(this String value)
        {
            // Use StringInfo.GetNextTextElement to really split Unicode strings.   This enumerates over base chars
            var charEnumerator = StringInfo.GetTextElementEnumerator(value);
            // Each step advances by one text element: a base character with its combining marks,
            // or a surrogate pair.
            while (charEnumerator.MoveNext())
            {
                yield return charEnumerator.Current as String;
            }
        }

        // Splits by spaces, ignoring spaces in quotes, expects processor to expand or collapse quotes
        public static IEnumerable<String> SplitCommandLine(this String commandLine, Boolean splitInTwoParts, Char quote = '"')
        {
            Boolean continueSplitting;
            Boolean inQuotes;
            // Called once per character, in order, by the private Split below; it flips the quote
            // flag on each quote char, and returns true only for a space outside quotes. In
            // two-part mode the first split turns off all later splitting, so everything after it,
            // spaces and quotes included, stays in the second piece.
            Boolean splitController(Char c)
            {
                if (!continueSplitting)
                {
                    return false;
                }

                if (quote == c)
                {
                    inQuotes = !inQuotes;
                }

                var shouldSplit = !inQuotes && c == ' ';
                if (splitInTwoParts && shouldSplit)
                {
                    continueSplitting = false;
                }

                return shouldSplit;
            }

            // Trimming first stops leading or trailing spaces from producing empty first or last
            // pieces.
            commandLine = commandLine?.Trim();
            if ( String.IsNullOrEmpty(commandLine))
            {
                return Enumerable.Empty<String>();
            }

            // The flags are set only here, after the empty check; the closure reads them lazily
            // while the returned sequence is enumerated.
            continueSplitting = true;
            inQuotes = false;

            // In normal mode `run "a b"  c` gives ["run", "a b", "c"]: the doubled space yields an
            // empty piece that the filter drops. In two-part mode it gives ["run", "\"a b\"  c"],
            // with the second piece neither trimmed nor unquoted.
            return Split(commandLine, splitController)
                .Select(arg => splitInTwoParts ? arg : arg.Trim().TrimMatchingQuotes(quote))
                .Where(arg => !String.IsNullOrEmpty(arg));
        }
        /// <summary>
        /// Each char the controller accepts ends a piece and is itself dropped, and the remainder
        /// is always yielded last, so n split chars give n + 1 pieces, some possibly empty.
        /// </summary>
        private static IEnumerable<String> Split(this String text, Func<Char, Boolean> splitController)
        {
            var start = 0;
            for (var index = 0; index < text.Length; index++)
            {
                if (splitController(text[index]))
                {
                    yield return text.Substring(start, index - start);
                    start = index + 1;
                }
            }

            yield return text.Substring(start);
        }

        public static String TrimMatchingQuotes(this String input, Char quote)
        {
            // Requires at least two chars so a lone quote is never stripped, and removes a single
            // pair only: "\"\"x\"\"" gives "\"x\"".
            return (input != null) && (input.Length >= 2) && (input[0] == quote) && (input[input.Length - 1] == quote) ? input.Substring(1, input.Length - 2) : input;
        }
        /// <summary>
        /// No separators returns an empty array, while a null separator array makes String.Split
        /// break on white space. Pieces are trimmed and any left empty are dropped, so "a, ,b" with
        /// ',' gives ["a", "b"].
        /// </summary>
        public static String[] SplitCsv(this String text, params Char[] separators) => String.IsNullOrEmpty(text) || (0 == separators?.Length) ? Array.Empty<String>() : text.Split(separators, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => !x.IsNullOrEmpty()).ToArray();
        public static String[] SplitByFirst(this String text, Char separator)
        {
            if (String.IsNullOrEmpty(text))
            {
                return Array.Empty<String>();
            }

            var sepPos = text.IndexOf(separator);
            // Splits ordinally at the first separator only: "k=v=w" gives ["k", "v=w"], and text
            // without one gives a single element.
            return sepPos < 0 ? new[] { text } : new[] { text.Substring(0, sepPos), text.Substring(sepPos + 1) };
        }
        public static String[] SplitByFirst(this String text, String separator)
        {
            if (String.IsNullOrEmpty(text))
            {
                return Array.Empty<String>();
            }

            if (String.IsNullOrEmpty(separator))
            {
                // An empty separator cannot be searched for, so the whole text comes back as one
                // element.
                return new[] { text };
            }

            // The separator is found ignoring case, so "aXb" split by "x" gives ["a", "b"].
            var sepPos = text.IndexOfNoCase(separator);
            return sepPos < 0 ? new[] { text } : new[] { text.Substring(0, sepPos), text.Substring(sepPos + separator.Length) };
        }
        public static String FirstCharToUpper(this String text) => FirstCharToUpperOrLower(text, true);
        public static String FirstCharToLower(this String text) => FirstCharToUpperOrLower(text, false);
        private static String FirstCharToUpperOrLower(this String text, Boolean toUpper)
        {
            if (String.IsNullOrEmpty(text))
            {
                return text;
            }

            var f = text[0];
            f = toUpper ? f.ToUpper() : f.ToLower();

            var length = text.Length;
            // Capacity and maximum capacity both equal the input length, which fits because one
            // char replaces one char.
            var sb = new StringBuilder(length, length);
            sb.Append(f);
            sb.Append(text, 1, length - 1);
            return sb.ToString();
        }

        // Parsing
        public static Int32 ParseInt32(this String text) => Int32.TryParse(text, out var value) ? value : 0;
        /// <summary>
        /// A failed parse also gives 0, so callers cannot tell it apart from the text "0".
        /// </summary>
        public static Single ParseSingle(this String text) => text.TryParseSingle(out var value) ? value : 0;
        /// <summary>
        /// Commas become dots so "1,5" parses as 1.5, but "1,000.5" turns into "1.000.5" and fails.
        /// NumberStyles.Any also allows signs, exponents and surrounding white space.
        /// </summary>
        public static Boolean TryParseSingle(this String text, out Single value) => Single.TryParse(text?.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out value);
        public static Double ParseDouble(this String text) => text.TryParseDouble(out var value) ? value : 0;
        public static Boolean TryParseDouble(this String text, out Double value) => Double.TryParse(text?.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out value);
        /// <summary>
        /// Hex styles accept digits and letters only, with no "0x" prefix: "ff" gives 255, while
        /// "1FF" overflows a byte and gives false.
        /// </summary>
        public static Boolean TryParseHex(this String text, out Byte value) => Byte.TryParse(text, NumberStyles.HexNumber, null, out value);
        public static Boolean TryParseHex(this String text, out UInt32 value) => UInt32.TryParse(text, NumberStyles.HexNumber, null, out value);
        public static Boolean TryParseHex(this String text, out UInt64 value) => UInt64.TryParse(text, NumberStyles.HexNumber, null, out value);

        // LocalizableString variants of String.Format, with logging exceptions
        public static String Format(this String format, Object arg0)
        {
            try
            {
                // A null format, or placeholders that point past the supplied arguments, throws
                // here; the catch logs it and returns null, so callers must handle null.
                return String.Format(CultureInfo, format, arg0);
            }
            catch (Exception exc)
            {
                Tracer.Error(exc, $"Error formatting string '{format}'");
                return null;
            }
        }
        /// <summary>
        /// Same as the one-argument overload: failures are logged and become null.
        /// </summary>
        public static String Format(this String format, Object arg0, Object arg1)
        {
            try
            {
                return String.Format(CultureInfo, format, arg0, arg1);
            }
            catch (Exception exc)
            {
                Tracer.Error(exc, $"Error formatting string '{format}'");
                return null;
            }
        }
        /// <summary>
        /// Same handling as above, for three arguments.
        /// </summary>
        public static String Format(this String format, Object arg0, Object arg1, Object arg2)
        {
            try
            {
                return String.Format(CultureInfo, format, arg0, arg1, arg2);
            }
            catch (Exception exc)
            {
                Tracer.Error(exc, $"Error formatting string '{format}'");
                return null;
            }
        }
        /// <summary>
        /// Catch-all overload; bad formats are logged with their text and give null.
        /// </summary>
        public static String Format(this String format, params Object[] args)
        {
            try
            {
                return String.Format(CultureInfo, format, args);
            }
            catch (Exception exc)
            {
                Tracer.Error(exc, $"Error formatting string '{format}'");
                return null;
            }
        }

        // Regular expressions
        public static Boolean IsMatch(this String text, String pattern) => !IsNullOrEmpty(text) && !IsNullOrEmpty(pattern) && Regex.IsMatch(text, pattern);

        // Xml decode/encode
        public static String XmlDecode(this String text) => WebUtility.HtmlDecode(text);
        /// <summary>
        /// HTML entity encoding also escapes the five XML special characters.
        /// </summary>
        public static String XmlEncode(this String text) => WebUtility.HtmlEncode(text);

        // Word splitting to build user visible labels
        // SplitWords("One2Three4555Five") ->  One 2 Three 4555 Five
        public static String SplitWords(this String text)
        {
            // Null or empty text is returned unchanged. The passes below only look at ASCII
            // letters and digits.
            if (IsNullOrEmpty(text))
            {
                return text;
            }

            // Insert space bewteen lower upper case transition
            text = Regex.Replace(text, "([a-z])([A-Z])", "$1 $2");

            // Insert space between digit and letter upper or lower case
            text = Regex.Replace(text, "([0-9])([A-Za-z])", "$1 $2");
            // Run after the digit-to-letter pass, so "One2Three4555Five" first becomes "One2
            // Three4555 Five", then "One 2 Three 4555 Five".
            text = Regex.Replace(text, "([A-Za-z])([0-9])", "$1 $2");

            // Insert a space when two uppers are followed by a lower: e.g. ABCdef -> ABC def
            text = Regex.Replace(text, @"([A-Z])([A-Z][a-z])", "$1 $2");

            return text;
        }
        /// <summary>
        /// Dashes and underscores become spaces, then one pass halves double spaces, so "a__b"
        /// gives "a b" but "a___b" keeps two spaces. "first_name-id" becomes "First name id".
        /// </summary>
        public static String MakeDisplayName(this String text) => text?.Replace('-', ' ').Replace('_', ' ').Replace("  ", " ").SplitWords()?.Trim()?.FirstCharToUpper();

        // HTML
        public static String GetTagInnerText(this String text, String tagName)
        {
            // Finds only the first bare "<tag>" with no attributes, ignoring case; "<b>x</b>" with
            // "b" gives "x".
            if (IsNullOrEmpty(text) || IsNullOrEmpty(tagName))
            {
                return null;
            }

            var start = "<" + tagName + ">";
            var pos = text.IndexOfNoCase(start);
            if (pos < 0)
            {
                return null;
            }

            // The closing tag is searched only after the opening one, so a closing tag that
            // appears earlier in the text is skipped.
            pos += start.Length;
            var end = text.IndexOfNoCase("</" + tagName + ">", pos);
            // A missing closing tag gives null, not the rest of the text.
            return end < 0 ? null : text.Substring(pos, end - pos);
        }

        // Protect against funky string being too long for serializer or not being enclosed by quotes (can cause serialization issues)
        public static String GetExtract(this String text, Int32 maxLength = 128) => (text?.Length > maxLength) ? $"({text.Length}) '{text.Substring(0, maxLength)}...'" : $"({text?.Length}) '{text}'";
        /// <summary>
        /// Accepts only ASCII digits and '-' in any position, so "1-2" and "-" pass while "1.5",
        /// "+1" and " 1" fail.
        /// </summary>
        public static Boolean IsDecimalString(this String text)
        {
            if (IsNullOrEmpty(text))
            {
                return false;
            }

            Boolean IsDecChar(Char m) => (m >= '0') && (m <= '9') || ('-' == m);            // Not super-strict but most decimal parsers allow white space

            foreach (var c in text)
            {
                if (!IsDecChar(c))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Member names match ignoring case; an empty or unknown text gives defaultValue.
        /// </summary>
        public static T GetEnumValue<T>(this String text, T defaultValue) where T : struct => TryGetEnumValue(text, out T value) ? value : defaultValue;

        /// <summary>
        /// Enum.TryParse also accepts numeric text and comma-separated member names, and a T that
        /// is not an enum makes it throw ArgumentException.
        /// </summary>
        public static Boolean TryGetEnumValue<T>(this String text, out T value) where T : struct
        {
            value = default;
            return !IsNullOrEmpty(text) && Enum.TryParse(text, true, out value);
        }

        /// <summary>
        /// Checks characters only, not length, so an odd-length string like "abc" passes here but
        /// fails FromHexString.
        /// </summary>
        public static Boolean IsHexString(this String text)
        {
            if (IsNullOrEmpty(text))
            {
                return false;
            }

            Boolean IsHexChar(Char m) => ((m >= '0') && (m <= '9')) || ((m >= 'a') && (m <= 'f')) || ((m >= 'A') && (m <= 'F'));

            foreach (var c in text)
            {
                if (!IsHexChar(c))
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Reads two chars per byte, high nibble first: "1A" gives 0x1A (26). Null, odd length or
        /// any non-hex char gives null and an error log.
        /// </summary>
        public static Byte[] FromHexString(this String text)
        {
            Int32 GetValue(Char w)
            {
                if ((w >= '0') && (w <= '9'))
                {
                    return w - '0';
                }

                if ((w >= 'A') && (w <= 'F'))
                {
                    return w - 'A' + 10;
                }

                if ((w >= 'a') && (w <= 'f'))
                {
                    return w - 'a' + 10;
                }

                // -1 marks a non-hex char so GetBytes can reject the whole string.
                return -1;
            }

            var textLength = text?.Length ?? 0;
            Byte[] GetBytes()
            {
                var bytesLength = textLength / 2;
                var bytes = new Byte[bytesLength];
                var t = 0;
                for (var b = 0; b < bytesLength; b++)
                {
                    var v1 = GetValue(text[t]); t++;
                    var v2 = GetValue(text[t]); t++;
                    if ((v1 < 0) || (v2 < 0))
                    {
                        return null;
                    }

                    // The first char supplies the top four bits: '1' and 'A' give (1 << 4) | 10 =
                    // 26.
                    bytes[b] = (Byte)((v1 << 4) | v2);
                }

                return bytes;
            }

            // Requiring an even length of at least 2 keeps both reads of text[t] in range and
            // rules out empty input.
            var result = (textLength > 1) && (textLength % 2 == 0) ? GetBytes() : null;
            if (result == null)
            {
                Tracer.Error("Not a hex string: '" + text + "'");
            }

            return result;
        }

        // Advanced strings
        public static Boolean ParseQueryKeyValuePairs(this String query, out IDictionary<String, String> keyValuePairs)
        {
            // The '?' must be the first character; a full URL is rejected here, unlike the
            // overload that returns a dictionary.
            if (IsNullOrEmpty(query) || query[0] != '?')
            {
                Tracer.Warning($"Query string is null or empty or does not start with '?': '{query}'");
                keyValuePairs = null;
                return false;
            }

            // The leading '?' is required and stripped; pairs split on '&' or ';'. Because '='
            // splitting drops empty pieces, "a==b" becomes parts ["a","b"], "a=" becomes ["a"]
            // with value "", and a lone "=" leaves no parts and is dropped. Repeated keys are
            // joined with commas, so "?x=1&x=2" yields x -> "1,2". Values holding '=' are
            // rejoined, so "?k=a=b" yields k -> "a=b".
            keyValuePairs = query.Substring(1)
                                 .Split(new[] { '&', ';' }, StringSplitOptions.RemoveEmptyEntries)
                                 .Select(parameter => parameter.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries))
                                 .Where(parts => parts.Length > 0)
                                 .Select(p1 => p1.Select(p2 => Uri.UnescapeDataString(p2)).ToArray())
                                 .GroupBy(parts => parts[0], parts => parts.Length > 2 ? String.Join("=", parts, 1, parts.Length - 1) : parts.Length > 1 ? parts[1] : "")
                                 .ToDictionary(grouping => grouping.Key, grouping => String.Join(",", grouping));
            // Succeeds even when no pairs remain, so "?" or "?&;" gives an empty dictionary. Keys
            // compare ordinally, so "A" and "a" stay separate entries.
            return true;
        }
        public static IDictionary<String, String> ParseQueryKeyValuePairs(this String query)
        {
            if (IsNullOrEmpty(query))
            {
                Tracer.Warning("Failed to Parse Query String, is null or empty");
                return new Dictionary<String, String>();
            }

            var questionMarkPosition = query.IndexOf("?", StringComparison.InvariantCultureIgnoreCase);
            if (questionMarkPosition == -1)
            {
                Tracer.Warning($"Failed to Parse Query String, '?' character is not found in '{query}'");
                return new Dictionary<String, String>();
            }

            // TrimStart drops extra leading '?' chars, so "??a=1" still works. Pieces are
            // unescaped only after splitting, so "%3D" and "%26" stay inside values; '+' is left
            // as is, and a fragment stays in the last value: "?a=1#top" gives a -> "1#top".
            return query.Substring(questionMarkPosition + 1)
                       .TrimStart(new[] { '?' })
                       .Split(new[] { '&', ';' }, StringSplitOptions.RemoveEmptyEntries)
                       .Select(parameter => parameter.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries))
                       .Where(parts => parts.Length > 0)
                       .Select(p1 => p1.Select(p2 => Uri.UnescapeDataString(p2)).ToArray())
                       .GroupBy(parts => parts[0], parts => parts.Length > 2 ? String.Join("=", parts, 1, parts.Length - 1) : parts.Length > 1 ? parts[1] : "")
                       .ToDictionary(grouping => grouping.Key, grouping => String.Join(",", grouping));
        }

        // Returns null on no match, should not throw exception
        public static String SingleMatch(this String input, String pattern, RegexOptions options = RegexOptions.None) => TrySingleMatch(input, pattern, options, out var value) ? value : null;
        public static Boolean TrySingleMatch(this String input, String pattern, out String value) => TrySingleMatch(input, pattern, RegexOptions.None, out value);
        /// <summary>
        /// Only the first match is used, and it must have exactly one capturing group, since Groups
        /// counts the whole match as group 0: "id=(\d+)" on "id=42" gives "42". Patterns with no
        /// group or with two groups give false.
        /// </summary>
        public static Boolean TrySingleMatch(this String input, String pattern, RegexOptions options, out String value)
        {
            try
            {
                // Null input or pattern, or an invalid pattern, makes Regex.Match throw; the catch
                // logs a warning and the method returns false with a null value.
                var m = Regex.Match(input, pattern, options);
                if (m.Success && (m.Groups.Count == 2))
                {
                    value = m.Groups[1].Value;
                    return true;
                }
            }
            catch (Exception exc)
            {
                Tracer.Warning(exc, "Error on single match");
            }

            value = null;
            return false;
        }
    }
}
