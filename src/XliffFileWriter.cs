namespace Zalbevan
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Xml;

    /// <summary>
    /// Writes strings to translate as an XLIFF 1.2 file: a section is a &lt;file&gt;, a group a
    /// &lt;group&gt; and each string a &lt;trans-unit&gt; whose &lt;source&gt; is the English text.
    /// Translations are added as &lt;target&gt; and read back by PluginLocalizationEngine.
    /// </summary>
    public class XliffFileWriter : IDisposable
    {
        private const String Namespace = "urn:oasis:names:tc:xliff:document:1.2";

        private readonly XmlWriter _xmlWriter;

        public XliffFileWriter(String filePath)
        {
            IoHelpers.EnsureFileDirectoryExists(filePath);
            this._xmlWriter = XmlWriter.Create(filePath, new XmlWriterSettings { Indent = true });
            this._xmlWriter.WriteStartElement("xliff", Namespace);
            this._xmlWriter.WriteAttributeString("version", "1.2");
        }

        /// <summary>
        /// The file lies beside the assembly and is named after it; the short strings of a size
        /// get the size in their name, for example "Demo.Width60.xliff".
        /// </summary>
        public static String CreateXliffFilePath(String extension, Assembly assembly, PluginImageSize imageSize)
        {
            var name = assembly.GetName().Name + (imageSize == PluginImageSize.None ? "" : "." + imageSize);
            return Path.Combine(assembly.GetFilePath() ?? "", name + "." + extension.TrimStart('.'));
        }

        public void WriteStartSection(String name)
        {
            this._xmlWriter.WriteStartElement("file", Namespace);
            this._xmlWriter.WriteAttributeString("original", name);
            this._xmlWriter.WriteAttributeString("source-language", "en");
            this._xmlWriter.WriteAttributeString("datatype", "plaintext");
            this._xmlWriter.WriteStartElement("body", Namespace);
        }

        public void WriteEndSection()
        {
            this._xmlWriter.WriteEndElement();
            this._xmlWriter.WriteEndElement();
        }

        public void WriteStartGroup(String name)
        {
            this._xmlWriter.WriteStartElement("group", Namespace);
            this._xmlWriter.WriteAttributeString("id", name);
        }

        public void WriteEndGroup() => this._xmlWriter.WriteEndElement();

        public void WriteString(String name, String value, String comment)
        {
            this._xmlWriter.WriteStartElement("trans-unit", Namespace);
            this._xmlWriter.WriteAttributeString("id", name);
            this._xmlWriter.WriteElementString("source", Namespace, value ?? "");
            if (!String.IsNullOrEmpty(comment))
            {
                this._xmlWriter.WriteElementString("note", Namespace, comment);
            }
            this._xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the string entries of the assembly's .resources files, one group per file.
        /// </summary>
        public void WriteResourceStrings(Assembly assembly, String pluginName)
        {
            foreach (var resourceName in assembly.FindFiles(@"\.resources$"))
            {
                this.WriteStartGroup(ActionString.ToString(pluginName, resourceName, null));
                using (var reader = new ResourceReader(assembly.GetStream(resourceName)))
                {
                    foreach (DictionaryEntry entry in reader)
                    {
                        if (entry.Value is String value)
                        {
                            this.WriteString(ActionString.ToString(pluginName, resourceName, (String)entry.Key), value, null);
                        }
                    }
                }
                this.WriteEndGroup();
            }
        }

        public void Dispose()
        {
            this._xmlWriter.WriteEndElement();
            this._xmlWriter.Dispose();
        }
    }
}
