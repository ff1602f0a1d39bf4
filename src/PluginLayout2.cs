/*
 * Holds one plugin mode's layout: touch, encoder and wheel pages, plus workspaces that refer to
 * pages by name. Read clears all four lists and finds the 'mode' element whose name matches
 * PluginModeName. It gives each section its own reader over that element, then runs
 * AddMissingItems so each workspace gets pages it lacks. Adding items through the lists calls
 * SaveLocal, which forwards to the owning configuration. Save writes the same structure back under
 * a 'mode' element.
 */
namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Linq;

    using Newtonsoft.Json;

    [DebuggerDisplay("Plugin '{PluginName}' Mode '{PluginModeName}'")]
    public class PluginLayout2
    {
        #region Read XML

        /// <summary>
        /// Parse errors are logged, not thrown, and the method returns true in every case. After an
        /// error, the lists keep what was read before it and are then padded with defaults.
        /// </summary>
        public bool Read(String xml)
        {
            try
            {
                this.Clear();
                this.ReadFromXml(xml);
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"Cannot load XML layout for plugin '{this.PluginName}' mode '{this.PluginModeName}'");
            }

            // Runs even after a failed parse, so a layout that read nothing still gets one
            // workspace with a touch, an encoder and a wheel page.
            this.AddMissingItems();

            return true;
        }

        /// <summary>
        /// Throws when there is no 'modes' element, which Read catches. Logs and returns false when
        /// no 'mode' element has a matching name (compared with EqualsNoCase).
        /// </summary>
        private bool ReadFromXml(String xml)
        {
            using (var stringReader = new StringReader(xml))
            using (var xmlReader = new XmlTextReader(stringReader))
            {
                if (!xmlReader.ReadToFollowing("modes"))
                {
                    throw new Exception("'modes' tag not found");
                }

                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Name.EqualsNoCase("mode")
                            && xmlReader.GetAttribute("name").EqualsNoCase(this.PluginModeName))
                        {
                            // ReadFrom takes the whole matching element as a tree. Each section
                            // below gets a fresh reader over that tree, so one section's forward
                            // search does not skip another's.
                            var node = XNode.ReadFrom(xmlReader);
                            var modeXml = xmlReader.ReadOuterXml();

                            this.ReadTouchPages(node.CreateReader());
                            this.ReadEncoderPages(node.CreateReader());
                            this.ReadWheelPages(node.CreateReader());
                            this.ReadWorkspaces(node.CreateReader());

                            return true;
                        }
                    }
                }
            }

            Tracer.Warning($"XML configuration not found for plugin '{this.PluginName}' mode '{this.PluginModeName}'");

            return false;
        }

        /// <summary>
        /// Returns false with a warning when the section is missing. A page without a name is
        /// skipped by stepping the reader one node forward, so the next search moves past it.
        /// </summary>
        private Boolean ReadTouchPages(XmlReader xmlReader)
        {
            if (!xmlReader.ReadToFollowing("touch_pages"))
            {
                Tracer.Warning("'touch_pages' tag not found");
                return false;
            }

            while (xmlReader.ReadToCurrentOrFollowing("touch_page"))
            {
                var name = xmlReader.GetAttribute("name");
                var displayName = xmlReader.GetAttribute("displayName");

                if (String.IsNullOrEmpty(name))
                {
                    Tracer.Warning("No name for 'touch_page'");
                    xmlReader.Read();
                    continue;
                }

                // CreateItem builds the page, pads it with empty slots and appends it before its
                // commands are read.
                var page = this.TouchPages.CreateItem(name, displayName);
                // ReadOuterXml moves the reader past this page, so the next search goes to the
                // next sibling page.
                var xml = xmlReader.ReadOuterXml();
                page.Commands.Read(xml);
            }

            return true;
        }

        /// <summary>
        /// Unlike touch pages, the XML is taken before the page is created; LoadContent then fills
        /// both commands and adjustments.
        /// </summary>
        private Boolean ReadEncoderPages(XmlReader xmlReader)
        {
            if (!xmlReader.ReadToFollowing("encoder_pages"))
            {
                Tracer.Warning("'encoder_pages' tag not found");
                return false;
            }

            while (xmlReader.ReadToCurrentOrFollowing("encoder_page"))
            {
                var name = xmlReader.GetAttribute("name");
                var displayName = xmlReader.GetAttribute("displayName");

                if (String.IsNullOrEmpty(name))
                {
                    Tracer.Warning("No name for 'encoder_page'");
                    xmlReader.Read();
                    continue;
                }

                var xml = xmlReader.ReadOuterXml();

                var page = this.EncoderPages.CreateItem(name, displayName);
                page.LoadContent(xml);
            }

            return true;
        }

        private Boolean ReadWheelPages(XmlReader xmlReader)
        {
            if (!xmlReader.ReadToFollowing("wheel_pages"))
            {
                Tracer.Warning("'wheel_pages' tag not found");
                return false;
            }

            while (xmlReader.ReadToCurrentOrFollowing("wheel_page"))
            {
                var name = xmlReader.GetAttribute("name");
                var displayName = xmlReader.GetAttribute("displayName");
                var template = xmlReader.GetAttribute("template");

                // A wheel page needs both a name and a template; if either is missing, the element
                // is skipped.
                if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(template))
                {
                    Tracer.Warning("No name or template name for 'wheel_page'");
                    xmlReader.Read();
                    continue;
                }

                var xml = xmlReader.ReadOuterXml();

                var parameters = this.ReadWheelPageParameters(xml);

                // Built directly and appended with List.Add, so unlike CreateItem this neither
                // pads the page nor triggers SaveLocal.
                var page = new PluginLayout2WheelPage(name, displayName, template, parameters);

                this.WheelPages.Add(page);
            }

            return true;
        }

        /// <summary>
        /// Returns null when the XML has no 'parameters' element, otherwise a possibly empty
        /// dictionary. Entries without a key are skipped. A repeated key makes Add throw, and that
        /// exception reaches Read's catch.
        /// </summary>
        private Dictionary<String, String> ReadWheelPageParameters(String xml)
        {
            using (var stringReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                if (!xmlReader.ReadToFollowing("parameters"))
                {
                    Tracer.Verbose("'parameters' tag not found");
                    return null;
                }

                var parameters = new Dictionary<String, String>();

                while (xmlReader.ReadToFollowing("parameter"))
                {
                    var key = xmlReader.GetAttribute("key");
                    var value = xmlReader.GetAttribute("value");

                    if (String.IsNullOrEmpty(key))
                    {
                        Tracer.Warning("No parameter key");
                        continue;
                    }

                    parameters.Add(key, value);
                }

                return parameters;
            }
        }

        /// <summary>
        /// Unlike the other sections, a missing 'workspaces' element only logs a warning, and the
        /// loop still runs.
        /// </summary>
        private void ReadWorkspaces(XmlReader xmlReader)
        {
            if (!xmlReader.ReadToFollowing("workspaces"))
            {
                Tracer.Warning("'workspaces' tag not found");
            }

            while (xmlReader.ReadToCurrentOrFollowing("workspace"))
            {
                var name = xmlReader.GetAttribute("name");
                var displayName = xmlReader.GetAttribute("displayName");

                // Page name lists accept ',', ';' or '|' as separators.
                var touchPages = xmlReader.GetAttribute("touchPages").SplitCsv(new[] { ',', ';', '|' });
                var encoderPages = xmlReader.GetAttribute("encoderPages").SplitCsv(new[] { ',', ';', '|' });
                var wheelpages = xmlReader.GetAttribute("wheelPages").SplitCsv(new[] { ',', ';', '|' });

                var activateAction = xmlReader.GetAttribute("activateAction");
                var activateActionParameter = xmlReader.GetAttribute("activateActionParameter");

                // The second arguments act as defaults: true for customizable and false for
                // permanent.
                var customizable = xmlReader.GetAttribute("customizable", true);
                var permanent = xmlReader.GetAttribute("permanent", false);

                // Attributes are read before the name check, but a nameless workspace is skipped
                // before anything is created.
                if (String.IsNullOrEmpty(name))
                {
                    Tracer.Warning($"No name for workspace of '{this.PluginModeName}' mode");
                    xmlReader.Read();
                    continue;
                }

                // CreateItem adds and pads the workspace, and Init then sets its page names and
                // flags.
                var workspace = this.Workspaces.CreateItem(name, displayName);
                workspace.Init(touchPages, encoderPages, wheelpages, activateAction, activateActionParameter, customizable, permanent);

                var xml = xmlReader.ReadOuterXml();
            }
        }

        #endregion

        #region Data

        /// <summary>
        /// Receives the SaveLocal calls; SaveLocal skips the call when this is null.
        /// </summary>
        public PluginConfiguration2 PluginConfiguration { get; }

        public String PluginName { get; set; }

        public String PluginModeName { get; set; }

        public PluginLayout2ItemList<PluginLayout2TouchPage> TouchPages { get; }

        public PluginLayout2ItemList<PluginLayout2EncoderPage> EncoderPages { get; }

        public PluginLayout2WheelPageList WheelPages { get; }

        public PluginLayout2ItemList<PluginLayout2Workspace> Workspaces { get; }

        #endregion

        #region Init

        public PluginLayout2(PluginConfiguration2 pluginConfiguration, String pluginName, String pluginModeName)
        {
            // Each list gets this layout as its owner, so deleting an item can reach the
            // workspaces and the configuration.
            this.TouchPages = new PluginLayout2ItemList<PluginLayout2TouchPage>("touch_pages", this);
            this.EncoderPages = new PluginLayout2ItemList<PluginLayout2EncoderPage>("encoder_pages", this);
            this.WheelPages = new PluginLayout2WheelPageList(this);
            this.Workspaces = new PluginLayout2ItemList<PluginLayout2Workspace>("workspaces", this);

            this.PluginConfiguration = pluginConfiguration;
            this.PluginName = pluginName;
            this.PluginModeName = pluginModeName;
        }

        public void Clear()
        {
            this.TouchPages.Clear();
            this.EncoderPages.Clear();
            this.WheelPages.Clear();
            this.Workspaces.Clear();
        }

        /// <summary>
        /// Ensures there is at least one workspace. Any workspace with no touch, encoder or wheel
        /// page gets a new one, created with a name from Helpers.NewGuid and a generated display
        /// name, and linked to it by name.
        /// </summary>
        public void AddMissingItems()
        {
            if (this.Workspaces.Count == 0)
            {
                this.Workspaces.CreateItem();
            }

            foreach (var workspace in this.Workspaces)
            {
                if (workspace.TouchPages.Count == 0)
                {
                    var page = this.TouchPages.CreateItem();
                    workspace.TouchPages.Add(page.Name);
                }

                // Pads every touch page on each workspace pass, not only the pages this workspace
                // lists; repeating it adds nothing once a page is full.
                foreach (var page in this.TouchPages)
                {
                    page.AddMissingItems();
                }

                if (workspace.EncoderPages.Count == 0)
                {
                    var page = this.EncoderPages.CreateItem();
                    workspace.EncoderPages.Add(page.Name);
                }

                foreach (var page in this.EncoderPages)
                {
                    page.AddMissingItems();
                }

                if (workspace.WheelPages.Count == 0)
                {
                    // The default wheel page uses the 'WheelToolAnalogClock' template.
                    AddWheelPage("WheelToolAnalogClock");
                }

                // Local function bound to the current loop workspace; the new wheel page starts
                // with an empty parameter dictionary.
                void AddWheelPage(String templateName)
                {
                    var wheelPage = this.WheelPages.CreateItem(templateName, new Dictionary<String, String>());
                    workspace.WheelPages.Add(wheelPage.Name);
                }
            }
        }

        #endregion

        #region Save

        public void SaveLocal() => this.PluginConfiguration?.SaveLocal();

        /// <summary>
        /// Writes the four sections in the same order that ReadFromXml reads them.
        /// </summary>
        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement("mode");
            writer.WriteAttributeString("name", this.PluginModeName);
            this.TouchPages.Save(writer);
            this.EncoderPages.Save(writer);
            this.WheelPages.Save(writer);
            this.Workspaces.Save(writer);
            writer.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// Returns the name of the first workspace whose touch page list contains the name (via
        /// ContainsNoCase), or null if none does.
        /// </summary>
        public String FindWorkspaceForTouchPage(String pageName) => this.Workspaces.FirstOrDefault(w =>w.TouchPages.ContainsNoCase(pageName) )?.Name;

        /// <summary>
        /// Same lookup as above, over the encoder page lists.
        /// </summary>
        public String FindWorkspaceForEncoderPage(String pageName) => this.Workspaces.FirstOrDefault(w =>w.EncoderPages.ContainsNoCase(pageName) )?.Name;
    }
}
