/*
 * Reads and writes an INI-style text file made of [group] headers and name=value lines. Entries
 * live in one dictionary keyed by group name, Separator and entry name, compared without case. A
 * separate list records which groups exist, for use by Save. Each Set call updates the entry and
 * rewrites the whole file, and Load replaces everything in memory with the file contents.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Zalbevan
{
    public class ConfigurationFile
    {
        public ConfigurationFile(String fileName)
        {
            this._fileName = fileName;
        }

        public String GetString(String groupName, String entryName, String defaultValue)
        {
            var key = this.MakeKey(groupName, entryName);
            // A missing key gives defaultValue, while a stored empty string is returned as it is.
            var result = this._entries.ContainsKey(key) ? this._entries[key] : defaultValue;
            return result;
        }

        public void SetString(String groupName, String entryName, String value)
        {
            this.AddGroup(groupName);

            var key = this.MakeKey(groupName, entryName);
            this._entries[key] = value;

            this.Save();
        }

        public Int32 GetInt32(String groupName, String entryName, Int32 defaultValue)
        {
            var asString = this.GetString(groupName, entryName, null);
            // A missing or unparseable value gives defaultValue, so "abc" or the overflowing
            // "99999999999" both return it.
            var result = asString != null && Int32.TryParse(asString, out var asInt) ? asInt : defaultValue;
            return result;
        }

        public void SetInt32(String groupName, String entryName, Int32 value) => this.SetString(groupName, entryName, value.ToString());

        public Boolean GetBoolean(String groupName, String entryName, Boolean defaultValue)
        {
            var asString = this.GetString(groupName, entryName, null);
            var result = asString != null && Boolean.TryParse(asString, out var asBoolean) ? asBoolean : defaultValue;
            return result;
        }

        public void SetBoolean(String groupName, String entryName, Boolean value) => this.SetString(groupName, entryName, value.ToString());

        public Boolean Save()
        {
            try
            {
                var sb = new StringBuilder();

                // Groups are written in sorted order, using the default culture-sensitive string
                // comparison rather than ordinal.
                this._groups.Sort();

                foreach (var groupName in this._groups)
                {
                    sb.AppendLine($"[{groupName}]");

                    var prefix = groupName + Separator;
                    var skip = prefix.Length;

                    // Entries are found by scanning the whole dictionary for keys that start with
                    // this group's prefix, so they appear in dictionary enumeration order, not
                    // sorted.
                    foreach (var entry in this._entries)
                    {
                        if (!entry.Key.StartsWithNoCase(prefix))
                        {
                            continue;
                        }

                        var entryName = entry.Key.Substring(skip);
                        sb.AppendLine($"{entryName}={entry.Value}");
                    }
                }

                File.WriteAllText(this._fileName, sb.ToString());
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Cannot write configuration file '{this._fileName}'");
                return false;
            }
        }

        public Boolean Load()
        {
            try
            {
                // Clearing happens inside the try before reading, so a missing or unreadable file
                // leaves the object empty and returns false.
                this._groups.Clear();
                this._entries.Clear();

                var content = File.ReadAllText(this._fileName);
                // Splitting on both characters with empty entries removed handles CRLF and LF
                // files alike.
                var lines = content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // Entries before the first header belong to group "". Save writes that group as
                // "[]", and a later Load reads it back as "".
                var groupName = "";

                foreach (var line in lines)
                {
                    var text = line.Trim();

                    if (text.Length == 0 || ';' == text[0])
                    {
                        // empty line or a comment - skip
                        continue;
                    }

                    if (text.StartsWith("[") && text.EndsWith("]"))
                    {
                        // new group
                        groupName = text.Substring(1, text.Length - 2).Trim();
                        continue;
                    }

                    var parts = text.SplitByFirst('=');

                    if (parts.Length != 2)
                    {
                        // invalid line - skip
                        continue;
                    }

                    // Names and values are trimmed, so surrounding spaces in a value are not kept.
                    var entryName = parts[0].Trim();
                    var entryValue = parts[1].Trim();

                    // A group is added only when it receives an entry, so a header with no entries
                    // below it is dropped.
                    this.AddGroup(groupName);
                    // Add throws on a key already read, ignoring case. The catch then logs,
                    // returns false and keeps the entries read up to that line.
                    this._entries.Add(this.MakeKey(groupName, entryName), entryValue);
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Cannot read configuration file '{this._fileName}'");
                return false;
            }
        }

        private String MakeKey(String groupName, String entryName) => groupName + Separator + entryName;

        private void AddGroup(String groupName)
        {
            // Group names match without case, as the entry keys do.
            if (!this._groups.Contains(groupName, StringComparer.OrdinalIgnoreCase))
            {
                this._groups.Add(groupName);
            }
        }

        private readonly String _fileName;
        private const String Separator = "[#@&$%]";
        private readonly List<String> _groups = new List<String>();
        private readonly Dictionary<String, String> _entries = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
    }
}
