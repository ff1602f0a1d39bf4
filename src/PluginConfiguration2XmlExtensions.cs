/*
 * Writes plugin metadata as attributes of one plugin_info element and reads it back. Load first
 * extracts the first plugin_info element's markup with one reader. It then parses only that
 * fragment with a second reader, so the attribute reads never walk the rest of the document. A
 * missing element or an empty name leaves the object unchanged. A missing attribute becomes null,
 * except displayName, which falls back to a name built from Name.
 */
namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Xml;

    public static class PluginConfiguration2XmlExtensions
    {
        public static void Save(this PluginInfo pluginInfo, XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("plugin_info");

            xmlWriter.WriteAttributeStringIfNotEmpty("name", pluginInfo.Name);
            xmlWriter.WriteAttributeStringIfNotEmpty("originalName", pluginInfo.OriginalName);
            xmlWriter.WriteAttributeStringIfNotEmpty("displayName", pluginInfo.DisplayName);
            xmlWriter.WriteAttributeStringIfNotEmpty("description", pluginInfo.Description);
            xmlWriter.WriteAttributeStringIfNotEmpty("author", pluginInfo.Author);
            xmlWriter.WriteAttributeStringIfNotEmpty("copyright", pluginInfo.Copyright);
            xmlWriter.WriteAttributeStringIfNotEmpty("version", pluginInfo.Version);
            xmlWriter.WriteAttributeStringIfNotEmpty("homepage", pluginInfo.Homepage);

            xmlWriter.WriteEndElement();
        }

        public static void Load(this PluginInfo pluginInfo, String xml)
        {
            // This code will throw exception when reading a "plugin_info" with some unexpected data,
            // so we read the "plugin_info" node first, then we create new reader from it.
            var node = ReadXmlNode(xml, "plugin_info");
            if (String.IsNullOrEmpty(node))
            {
                Tracer.Warning("No 'plugin_info' node");
                return;
            }

            using (var sr = new StringReader(node))
            using (var xr = XmlReader.Create(sr))
            {
                // The fragment's root is plugin_info, so this moves the reader onto it and
                // GetAttribute can read its attributes.
                xr.ReadToFollowing("plugin_info");

                var name = xr.GetAttribute("name");
                if (String.IsNullOrEmpty(name))
                {
                    Tracer.Warning("No 'plugin_info/name' attribute");
                    return;
                }

                if (pluginInfo == null)
                {
                    pluginInfo = new PluginInfo();
                }

                pluginInfo.Name = name;
                pluginInfo.OriginalName = xr.GetAttribute("originalName");
                // The fallback applies only when the attribute is absent; an empty displayName
                // attribute is kept as an empty string.
                pluginInfo.DisplayName = xr.GetAttribute("displayName") ?? pluginInfo.Name.MakeDisplayName();
                pluginInfo.Description = xr.GetAttribute("description");
                pluginInfo.Author = xr.GetAttribute("author");
                pluginInfo.Copyright = xr.GetAttribute("copyright");
                pluginInfo.Version = xr.GetAttribute("version");
                pluginInfo.Homepage = xr.GetAttribute("homepage");
            }
        }

        private static String ReadXmlNode(String xml, String nodeName)
        {
            using (var sr = new StringReader(xml))
            using (var xr = XmlReader.Create(sr))
            {
                // ReadToFollowing returns false when no element has that name, which yields null.
                // Otherwise ReadOuterXml returns the element's markup including its children; for
                // example, from root containing plugin_info with name x, it returns just the
                // plugin_info element.
                return xr.ReadToFollowing(nodeName) ? xr.ReadOuterXml() : null;
            }
        }
    }
}
