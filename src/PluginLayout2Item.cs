/*
 * Base for named layout items. It keeps the XML tag name, the name and the display name. Save
 * writes the element with the name, a display name only when it is not empty, and whatever content
 * the subclass's SaveContent adds.
 */
namespace Zalbevan
{
    using System;
    using System.Xml;

    public abstract class PluginLayout2Item
    {
        protected readonly String _tagName;

        public String Name { get; set; }

        public String DisplayName { get; set; }

        public PluginLayout2Item(String tagName) => this._tagName = tagName;

        public PluginLayout2Item(String tagName, String name, String displayName)
        {
            this._tagName = tagName;
            this.Name = name;

            // Without a display name, one is derived: a 32-character hex name is used unchanged,
            // and any other name is passed through SplitWords.
            this.DisplayName = String.IsNullOrEmpty(displayName) ? MakeDisplayName() : displayName;

            String MakeDisplayName()
            {
                var result = this.Name.Length == 32 && this.Name.IsHexString() ? this.Name : this.Name.SplitWords();

                return result;
            }
        }

        /// <summary>
        /// The list lookups match items by name through this case-insensitive comparison.
        /// </summary>
        public bool IsSame(String otherPageName) => this.Name.EqualsNoCase(otherPageName);

        public virtual void Save(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(this._tagName);

            xmlWriter.WriteAttributeString("name", this.Name);
            xmlWriter.WriteAttributeStringIfNotEmpty("displayName", this.DisplayName);

            this.SaveContent(xmlWriter);

            xmlWriter.WriteEndElement();
        }

        protected abstract void SaveContent(XmlWriter xmlWriter);

        /// <summary>
        /// Default for items that have no slots to pad.
        /// </summary>
        public virtual Boolean AddMissingItems() => false;
    }
}
