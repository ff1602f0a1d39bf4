namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Library images the user chose for actions, keyed by action and parameter ignoring case;
    /// the twin of PluginActionStrings.
    /// </summary>
    public class PluginActionImages
    {
        private readonly DictionaryNoCase<PluginImage> _images = new DictionaryNoCase<PluginImage>();

        /// <summary>
        /// Nothing here changes an image, so the configuration is never saved from here.
        /// </summary>
        public PluginActionImages(PluginConfiguration2 pluginConfiguration)
        {
        }

        public void Clear() => this._images.Clear();

        private static String GetKey(String actionName, String actionParameter) => CombinedString.GetString(actionName, actionParameter);

        /// <summary>
        /// Falls back to the parameterless image when no image is set for this parameter.
        /// </summary>
        public PluginImage GetImage(String actionName, String actionParameter)
            => this._images.GetValue(GetKey(actionName, actionParameter)) ?? this._images.GetValue(GetKey(actionName, null));

        public void Load(String xml)
        {
            this.Clear();

            using (var stringReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                if (!xmlReader.ReadToFollowing("images"))
                {
                    Tracer.Warning("'images' tag not found");
                    return;
                }

                using (var imagesReader = xmlReader.ReadSubtree())
                {
                    while (imagesReader.ReadToFollowing("image"))
                    {
                        var actionName = imagesReader.GetAttribute("action");
                        // The image is one combined string of image name and library, as PluginImage.GetString writes it.
                        var image = new CombinedString(imagesReader.GetAttribute("image"));
                        if (String.IsNullOrEmpty(actionName) || image.String1 == null)
                        {
                            Tracer.Warning("Action name or image is missing");
                            continue;
                        }

                        this._images[GetKey(actionName, imagesReader.GetAttribute("actionParameter"))] = new PluginImage(image.String1, image.String2);
                    }
                }
            }
        }

        public void Save(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("images");

            foreach (var pair in this._images)
            {
                var key = new CombinedString(pair.Key);
                xmlWriter.WriteStartElement("image");
                xmlWriter.WriteAttributeString("action", key.String1);
                xmlWriter.WriteAttributeStringIfNotEmpty("actionParameter", key.String2);
                xmlWriter.WriteAttributeString("image", pair.Value.GetString());
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }
    }
}
