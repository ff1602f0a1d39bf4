/*
 * Stores named option strings in a case-insensitive dictionary and reads them back as text,
 * integers, booleans or split lists. A caller-supplied default is used when an option is missing
 * or does not parse. Options load from a dictionary or from 'option' elements inside a named XML
 * element, and save back to that element form.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    public class PluginConfiguration2Options
    {
        private Dictionary<String, String> _options = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);

        public String GetString(String optionName, String defaultValue)
        {
            // Returns the stored value even when it is null, which happens after the XML load
            // meets an option with no value attribute.
            var optionValue = this._options.ContainsKey(optionName) ? this._options[optionName] : defaultValue;

            return optionValue;
        }

        public Int32 GetInt32(String optionName, Int32 defaultValue)
        {
            var optionValueString = this.GetString(optionName, null);
            // Falls back to the default both when the option is missing and when its text is not a
            // whole number; for example, "12a" gives defaultValue.
            var optionValue = optionValueString != null && Int32.TryParse(optionValueString, out var value) ? value : defaultValue;

            return optionValue;
        }

        public Boolean GetBoolean(String optionName, Boolean defaultValue)
        {
            var optionValueString = this.GetString(optionName, null);
            // Boolean.TryParse accepts only "true" or "false", ignoring case, so a value like "1"
            // returns the default.
            var optionValue = optionValueString != null && Boolean.TryParse(optionValueString, out var value) ? value : defaultValue;

            return optionValue;
        }

        public String[] GetStringArray(String optionName, Char separator = ';')
        {
            var optionValueString = this.GetString(optionName, null);
            // A missing option gives an empty array.
            var result = optionValueString != null ? optionValueString.SplitCsv(separator) : new String[0];

            return result;
        }

        public void SetString(String optionName, String value)
        {
            // A null value removes the option, so a later read returns the caller's default.
            if (value != null)
            {
                this._options[optionName] = value;
            }
            else
            {
                if (this._options.ContainsKey(optionName))
                {
                    this._options.Remove(optionName);
                }
            }
        }

        public void Clear()
        {
            this._options.Clear();
        }

        public void Load(Dictionary<String, String> options)
        {
            // Replaces all current options with the given ones.
            this.Clear();

            this._options.AddRange(options);
        }

        public void Load(String xml, String tagName)
        {
            this._options.Clear();

            var element = "";

            // First pass: finds the first element named tagName and copies its full XML; if there
            // is none, the options stay empty.
            using (var stringReader = new StringReader(xml))
            using (var reader = XmlReader.Create(stringReader))
            {
                if (!reader.ReadToFollowing(tagName))
                {
                    Tracer.Trace("'" + tagName + "' tag not found");

                    return;
                }

                element = reader.ReadOuterXml();
            }

            using (var stringReader2 = new StringReader(element))
            using (var reader2 = XmlReader.Create(stringReader2))
            {
                // Second pass scans only that copied element, so options elsewhere in the document
                // are ignored.
                while (reader2.ReadToFollowing("option"))
                {
                    var name = reader2.GetAttribute("name");
                    var value = reader2.GetAttribute("value");
                    if (String.IsNullOrEmpty(name))
                    {
                        Tracer.Warning("Option name not found");

                        continue;
                    }

                    // On duplicate names the first occurrence wins; later ones are logged and
                    // skipped.
                    if (this._options.ContainsKey(name))
                    {
                        Tracer.Warning("Duplicate option '" + name + "'");

                        continue;
                    }

                    this._options[name] = value;
                }
            }
        }

        public void Save(XmlWriter xmlWriter, String tagName)
        {
            xmlWriter.WriteStartElement(tagName);
            foreach (var pair in this._options)
            {
                xmlWriter.WriteStartElement("option");
                xmlWriter.WriteAttributeString("name", pair.Key);
                xmlWriter.WriteAttributeStringIfNotEmpty("value", pair.Value);
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }
    }
}
