/*
 * Keeps custom texts for actions per action name, parameter and image size, in a dictionary whose
 * key joins all three with CombinedString. SetString and DeleteString change the store and then
 * ask the owning configuration to save locally. Load rebuilds the store from the 'strings' element
 * of an XML text, and Save writes it back with the same element and attribute names. GetString
 * looks up the text for a given parameter and falls back to the entry stored without a parameter.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    public class PluginActionStrings
    {
        private readonly PluginConfiguration2 _pluginConfiguration;
        /// <summary>
        /// Keys ignore case, so names and parameters that differ only in case share one entry.
        /// </summary>
        private readonly Dictionary<String, PluginActionString> _strings = new Dictionary<String, PluginActionString>(StringComparer.OrdinalIgnoreCase);

        public PluginActionStrings(PluginConfiguration2 pluginConfiguration)
        {
            this._pluginConfiguration = pluginConfiguration;
        }

        // Save
        public PluginActionString[] GetStrings() => this._strings.Values.ToArray();

        // Plugin device names
        public IEnumerable<KeyValuePair<String, PluginActionString>> AsEnumerable(PluginImageSize pluginImageSize)
            => this._strings
                .AsEnumerable()
                .Where(pair => (pair.Value.ImageSize == pluginImageSize));

        public void Clear()
        {
            this._strings.Clear();
        }

        /// <summary>
        /// The image size enters the key as its enum text, so the same action and parameter get a
        /// separate entry for each size.
        /// </summary>
        private String GetKey(String actionName, String actionParameter, PluginImageSize pluginImageSize)
        {
            var key = CombinedString.GetString(actionName, actionParameter, pluginImageSize.ToString());

            return key;
        }

        /// <summary>
        /// Unlike AsEnumerable, which needs the stored size to equal the given one, this keeps
        /// every entry whose size flags include all the given flags.
        /// </summary>
        public PluginActionString[] GetStrings(PluginImageSize pluginImageSize)
        {
            var list = new List<PluginActionString>();

            foreach (var value in this._strings.Values)
            {
                // imageSize can be a flag with mutiple values set
                if (pluginImageSize == (value.ImageSize & pluginImageSize))
                {
                    list.Add(value);
                }
            }

            return list.ToArray();
        }

        public String GetString(String actionName, String actionParameter, PluginImageSize pluginImageSize)
        {
            // Looks up the key for the given parameter and returns its text, or null when absent.
            String GetString(String parameter)
            {
                // Command or adjustment
                var key = this.GetKey(actionName, parameter, pluginImageSize);
                var value = this._strings.ContainsKey(key) ? this._strings[key].Text : null;

                return value;
            }

            // Tries the exact parameter first; if no text is stored for it, the entry saved with a
            // null parameter serves as the action's default.
            var selectedString = GetString(actionParameter) ?? GetString(null);

            return selectedString;
        }

        public void SetString(String actionName, String actionParameter, PluginImageSize pluginImageSize, String text)
        {
            // Command or adjustment
            var key = this.GetKey(actionName, actionParameter, pluginImageSize);

            this._strings[key] = new PluginActionString(actionName, actionParameter, pluginImageSize, text);

            // Each call saves at once, so setting many strings saves once per string.
            this._pluginConfiguration.SaveLocal();
        }

        public void DeleteString(String actionName, String actionParameter, PluginImageSize pluginImageSize)
        {
            // Command or adjustment
            var key = this.GetKey(actionName, actionParameter, pluginImageSize);
            // A save happens only when an entry was actually removed.
            if (this._strings.ContainsKey(key))
            {
                this._strings.Remove(key);

                this._pluginConfiguration.SaveLocal();
            }
        }

        public Boolean Load(String xml)
        {
            // The store is cleared first, so a false result leaves it empty.
            this.Clear();

            using (var stringReader = new StringReader(xml))
            using (var reader = new XmlTextReader(stringReader) { XmlResolver = null })
            {
                // Skips ahead to the first 'strings' element; without one, nothing is loaded.
                if (!reader.ReadToFollowing("strings"))
                {
                    Tracer.Warning("'strings' tag not found");

                    return false;
                }

                // Reads that whole element as a node, so the loop below sees only its contents.
                var node = XNode.ReadFrom(reader);
                var nodeReader = node.CreateReader();

                while (nodeReader.Read())
                {
                    if ((XmlNodeType.Element == nodeReader.NodeType) && nodeReader.Name.EqualsNoCase("string"))
                    {
                        var actionName = nodeReader.GetAttribute("action");
                        var actionParameter = nodeReader.GetAttribute("actionParameter");
                        // A missing imageSize attribute yields 0, which the next check rejects.
                        var imageSize = (PluginImageSize)(nodeReader.GetAttribute("imageSize")?.GetImageSize() ?? 0);
                        var text = nodeReader.GetAttribute("text");
                        // Entries lacking an action name, image size or text are skipped with a
                        // warning rather than stopping the load.
                        if (String.IsNullOrEmpty(actionName) || imageSize == 0 || String.IsNullOrEmpty(text))
                        {
                            Tracer.Warning("Action name or image size or text is missing");

                            continue;
                        }

                        // Each loaded entry goes through SetString, whose save is skipped while
                        // the configuration loads.
                        this.SetString(actionName, actionParameter, imageSize, text);
                    }
                }
            }

            return true;
        }

        public void Save(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("strings");

            // Writes one 'string' element per entry, using the attribute names Load reads.
            foreach (var value in this._strings.Values)
            {
                xmlWriter.WriteStartElement("string");
                xmlWriter.WriteAttributeString("action", value.ActionName);
                xmlWriter.WriteAttributeStringIfNotEmpty("actionParameter", value.ActionParameter);
                xmlWriter.WriteAttributeString("imageSize", value.ImageSize.ToString());
                xmlWriter.WriteAttributeString("text", value.Text);
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }
    }
}
