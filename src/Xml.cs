/*
 * Reads typed values out of XML, with a default for anything missing or unparsable, across
 * XmlReader, the XmlNode DOM and XElement, and writes attributes only when they carry text.
 * Booleans are read two ways: the XmlReader and XmlNode helpers treat any text other than "true"
 * under EqualsNoCase as false, while the XElement helpers use Boolean.TryParse and fall back to
 * the default. SerializableDictionary adds IXmlSerializable to a Dictionary, writing each entry as
 * an item with key and value children serialized by XmlSerializer.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.Xml.Linq;


    // MARK: XmlExtensions

    public static class XmlExtensions
    {
        // MARK: XmlReader

        public static Boolean GetAttribute(this XmlReader xmlReader, String name, Boolean defaultValue)
        {
            xmlReader.CheckNullArgument(nameof(xmlReader));
            var attributeValue = xmlReader.GetAttribute(name);
            // Only a missing attribute gives the default; present text such as "yes" or "1" gives
            // false.
            return attributeValue == null ? defaultValue : attributeValue.EqualsNoCase("true");
        }

        public static Int32 GetAttribute(this XmlReader xmlReader, String name, Int32 defaultValue)
        {
            xmlReader.CheckNullArgument(nameof(xmlReader));
            var attributeValue = xmlReader.GetAttribute(name);
            // A missing attribute passes null, which TryParse rejects, so missing and malformed
            // values such as "12px" both give the default.
            return Int32.TryParse(attributeValue, out var parsedValue) ? parsedValue : defaultValue;
        }

        public static UInt32 GetAttribute(this XmlReader xmlReader, String name, UInt32 defaultValue)
        {
            xmlReader.CheckNullArgument(nameof(xmlReader));
            var attributeValue = xmlReader.GetAttribute(name);
            // Negative text such as "-1" fails UInt32 parsing and gives the default.
            return UInt32.TryParse(attributeValue, out var parsedValue) ? parsedValue : defaultValue;
        }

        /// <summary>
        /// ReadOuterXml leaves the reader on the node after the element it read, which may already
        /// be the next element of that name; ReadToFollowing alone would step over it.
        /// </summary>
        public static Boolean ReadToCurrentOrFollowing(this XmlReader xmlReader, String name)
            => xmlReader.IsStartElement(name) || xmlReader.ReadToFollowing(name);

        // MARK: XmlWriter

        public static void WriteAttributeStringIfNotEmpty(this XmlWriter xmlWriter, String localName, String value)
        {
            xmlWriter.CheckNullArgument(nameof(xmlWriter));
            // Null and empty values write no attribute, so reading it back with GetAttribute gives
            // the caller's default rather than an empty string.
            if (!String.IsNullOrEmpty(value))
            {
                xmlWriter.WriteAttributeString(localName, value);
            }
        }

        // MARK: XmlNode

        public static String GetChildText(this XmlNode xmlNode, String childTagName, String defaultValue = null)
        {
            xmlNode.CheckNullArgument(nameof(xmlNode));
            // SelectSingleNode takes an XPath expression and returns the first match; a present
            // but empty child gives an empty string, not the default.
            return xmlNode.SelectSingleNode(childTagName)?.InnerText ?? defaultValue;
        }

        public static Boolean GetChildBoolean(this XmlNode xmlNode, String childTagName, Boolean defaultValue = false)
        {
            var value = xmlNode.GetChildText(childTagName);
            // As with the XmlReader overload, present text other than "true" gives false, not the
            // default.
            return value == null ? defaultValue : value.EqualsNoCase("true");
        }

        public static UInt32 GetChildUInt32(this XmlNode xmlNode, String childTagName, UInt32 defaultValue = 0)
        {
            return UInt32.TryParse(xmlNode.GetChildText(childTagName), out var value) ? value : defaultValue;
        }

        // MARK: XElement

        public static String GetElementValue(this XElement element, String subElementName, String defaultValue = null)
        {
            // A null element or missing child gives the default, but a present empty child gives
            // an empty string.
            return element?.Element(subElementName)?.GetValue(defaultValue) ?? defaultValue;
        }

        public static Boolean GetElementValue(this XElement element, String subElementName, Boolean defaultValue)
        {
            return element?.Element(subElementName)?.GetValue(defaultValue) ?? defaultValue;
        }

        public static Int32 GetElementValue(this XElement element, String subElementName, Int32 defaultValue)
        {
            return element?.Element(subElementName)?.GetValue(defaultValue) ?? defaultValue;
        }

        public static String GetValue(this XElement element, String defaultValue = null)
        {
            return element?.Value ?? defaultValue;
        }

        public static Boolean GetValue(this XElement element, Boolean defaultValue)
        {
            // Boolean.TryParse accepts "true" or "false" in any case and rejects text such as "1"
            // or "yes", which then gives the default.
            return Boolean.TryParse(element?.Value, out var value) ? value : defaultValue;
        }

        public static Int32 GetValue(this XElement element, Int32 defaultValue)
        {
            return Int32.TryParse(element?.Value, out var value) ? value : defaultValue;
        }

        public static String GetAttributeValue(this XElement element, String attributeName, String defaultValue = null)
        {
            return element?.Attribute(attributeName)?.Value ?? defaultValue;
        }

        public static Boolean GetAttributeValue(this XElement element, String attributeName, Boolean defaultValue)
        {
            return Boolean.TryParse(element?.Attribute(attributeName)?.Value, out var value) ? value : defaultValue;
        }

        public static Int32 GetAttributeValue(this XElement element, String attributeName, Int32 defaultValue)
        {
            return Int32.TryParse(element?.Attribute(attributeName)?.Value, out var value) ? value : defaultValue;
        }
    }

    /// <summary>
    /// WriteXml writes only the items inside the enclosing element, while ReadXml also consumes
    /// that element's start and end tags.
    /// </summary>
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary()
        {
        }

        public SerializableDictionary(IEqualityComparer<TKey> comparer) : base(comparer)
        {

        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Existing entries are dropped so the dictionary ends up holding only what the XML
            // contains.
            this.Clear();
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));
            // Read before advancing, since Read moves past the start tag; an empty element has no
            // end tag to consume, so the method returns with the dictionary empty.
            var wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
            {
                return;
            }

            // Each pass consumes one item with its key and value; MoveToContent skips whitespace
            // and comments so this check sees either the next item or the closing tag.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                var key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                var value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                // Dictionary.Add throws on a duplicate key, so XML that repeats a key fails the
                // read.
                this.Add(key, value);
                reader.ReadEndElement();
                reader.MoveToContent();
            }
            // Consumes the closing tag so the reader is left after this dictionary.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            // An empty namespace list stops XmlSerializer adding xsi and xsd declarations to each
            // key and value.
            var ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // Items follow the dictionary's enumeration order.
            foreach (var key in this.Keys)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key, ns);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                valueSerializer.Serialize(writer, this[key], ns);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
