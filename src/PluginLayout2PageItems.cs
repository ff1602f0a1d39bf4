namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// The action slots of a page layer in order; an empty slot is a null entry, so positions
    /// survive saving and reading.
    /// </summary>
    public class PluginLayout2PageItems : List<ActionString>
    {
        private readonly String _tagName;

        public PluginLayout2PageItems(String tagName, Int32 itemsCount)
            : base(itemsCount)
        {
            this._tagName = tagName;
        }

        /// <summary>
        /// Reads the first element named after this list's tag; without one the slots are kept.
        /// </summary>
        public void Read(String xml)
        {
            using (var stringReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                if (!xmlReader.ReadToFollowing(this._tagName))
                {
                    Tracer.Warning($"'{this._tagName}' tag not found");
                    return;
                }

                this.Clear();

                using (var itemsReader = xmlReader.ReadSubtree())
                {
                    while (itemsReader.ReadToFollowing("item"))
                    {
                        var action = itemsReader.GetAttribute("action");
                        this.Add(String.IsNullOrEmpty(action) ? null : new ActionString(action));
                    }
                }
            }
        }

        public void Save(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(this._tagName);

            foreach (var item in this)
            {
                xmlWriter.WriteStartElement("item");
                xmlWriter.WriteAttributeStringIfNotEmpty("action", item?.ToString());
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }
    }
}
