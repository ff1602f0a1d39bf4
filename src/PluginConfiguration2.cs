/*
 * Saves a plugin's configuration to XML and reads it back: plugin info, options, round and square
 * pages, per-mode layouts, action images and strings, built-in and user macros, and links. Save
 * writes one "configuration" element with its sections in a fixed order through a single
 * XmlWriter. Loading works differently: each section opens its own reader over the whole XML
 * string and searches for its element by name. The local file path is fixed when the two-argument
 * constructor runs, from the plugin name and device type. LoadXml sets a shared flag that turns
 * SaveLocal into a no-op until loading ends.
 */
using Zalbevan;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

// Ignore Spelling: Xml xmlns

namespace Zalbevan
{
    // This file contains code for saving/loading plugin configuration to/from XML.

    //#################################################################################################

    public class PluginConfiguration2
    {
        /// <summary>
        /// Set only by the two-argument constructor. When null, LoadXml skips the plugin-name check
        /// and reads mode names from the XML's "modes" element instead of asking the plugin.
        /// </summary>
        public Plugin Plugin { get; }

        /// <summary>
        /// Only used here to choose the "_30_" infix in the configuration file name.
        /// </summary>
        public DeviceType DeviceType { get; }

        /// <summary>
        /// Comes from PluginInfo, which LoadXml fills, so it reflects the last loaded XML rather
        /// than Plugin.Name.
        /// </summary>
        public string Name => PluginInfo?.Name;

        #region Fields

        /// <summary>
        /// Raised only through SendModifiedEvent. Save, load and clear in this class do not raise
        /// it themselves.
        /// </summary>
        public event EventHandler<EventArgs> Modified;

        /// <summary>
        /// The round and square pages are built with this configuration as their owner.
        /// RemoveOrphanLinks reaches them through each layout's PluginConfiguration.
        /// </summary>
        public PluginLayout2RoundPage RoundPage { get; }

        public PluginLayout2SquarePage SquarePage { get; }
        /// <summary>
        /// True only while LoadXml runs. It is reset in a finally block, so a throw during loading
        /// does not leave local saving switched off.
        /// </summary>
        private bool _ignoreSaveLocal = false;

        /// <summary>
        /// Created once and filled by PluginInfo.Load during LoadXml. Clear leaves it untouched,
        /// and the next load overwrites it.
        /// </summary>
        public PluginInfo PluginInfo { get; } = new PluginInfo();

        public PluginActionImages ActionImages { get; }

        public PluginActionStrings ActionStrings { get; }

        /// <summary>
        /// Filled from "macro_commands" and also from command entries of a "macros" element; the
        /// other three macro collections follow the same pattern with their own element names.
        /// </summary>
        public PluginActionParametersT<PluginMacroCommand> MacroCommands { get; } = new PluginActionParametersT<PluginMacroCommand>();

        public PluginActionParametersT<PluginMacroAdjustment> MacroAdjustments { get; } = new PluginActionParametersT<PluginMacroAdjustment>();

        public PluginActionParametersT<PluginMacroCommand> UserMacroCommands { get; } = new PluginActionParametersT<PluginMacroCommand>();

        public PluginActionParametersT<PluginMacroAdjustment> UserMacroAdjustments { get; } = new PluginActionParametersT<PluginMacroAdjustment>();

        /// <summary>
        /// Filled by LoadLinks with only the links that pass PluginLinkAction.IsValid.
        /// </summary>
        public PluginActionParametersT<PluginLinkAction> LinkActions { get; } = new PluginActionParametersT<PluginLinkAction>();

        /// <summary>
        /// One layout per mode name, created in LoadXml in the order the mode names are returned;
        /// GetLayout searches this list.
        /// </summary>
        public List<PluginLayout2> PluginLayouts { get; } = new List<PluginLayout2>();

        /// <summary>
        /// Saved and loaded under the element name "options".
        /// </summary>
        public PluginConfiguration2Options Options { get; } = new PluginConfiguration2Options();

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves Plugin null, DeviceType at its default and _localFilePath null. File.Exists
        /// returns false for a null path, so LoadLocal then returns false.
        /// </summary>
        public PluginConfiguration2()
        {
            RoundPage = new PluginLayout2RoundPage(this);
            SquarePage = new PluginLayout2SquarePage(this);
            ActionImages = new PluginActionImages(this);
            ActionStrings = new PluginActionStrings(this);
        }

        /// <summary>
        /// The path is computed last because GetConfigurationFileName reads Plugin and DeviceType,
        /// which must already be assigned.
        /// </summary>
        public PluginConfiguration2(Plugin plugin, DeviceType deviceType)
        {
            Plugin = plugin;
            DeviceType = deviceType;
            RoundPage = new PluginLayout2RoundPage(this);
            SquarePage = new PluginLayout2SquarePage(this);
            ActionImages = new PluginActionImages(this);
            ActionStrings = new PluginActionStrings(this);

            SetConfigurationFilePath();
        }

        #endregion

        /// <summary>
        /// Empties every page, layout list and parameter collection, but keeps Plugin, PluginInfo
        /// and the local file. It neither saves nor raises Modified.
        /// </summary>
        public void Clear()
        {
            PluginLayouts.Clear();
            RoundPage.Clear();
            SquarePage.Clear();
            ActionImages.Clear();
            ActionStrings.Clear();
            MacroCommands.Clear();
            MacroAdjustments.Clear();
            UserMacroCommands.Clear();
            UserMacroAdjustments.Clear();
            LinkActions.Clear();
            Options.Clear();
        }

        /// <summary>
        /// Deletes the local file first, then resets each layout, then writes a fresh file.
        /// SaveLocal's result is not checked, so if the write fails the file stays deleted.
        /// </summary>
        public void ClearLayout()
        {
            DeleteLocal();

            foreach (var pluginLayout in PluginLayouts)
            {
                pluginLayout.Clear();
                // Runs right after Clear, so each layout ends up holding the items AddMissingItems
                // supplies rather than nothing.
                pluginLayout.AddMissingItems();
            }
            RoundPage.Clear();
            SquarePage.Clear();

            SaveLocal();
        }

        /// <summary>
        /// Same walk as ClearLayout but without clearing or saving, so existing items are kept and
        /// only missing ones are added.
        /// </summary>
        public void AddMissingItems()
        {
            foreach (var pluginLayout in PluginLayouts)
            {
                pluginLayout.AddMissingItems();
            }
            RoundPage.AddMissingItems();
            SquarePage.AddMissingItems();
        }

        /// <summary>
        /// Compares case-insensitively, so "edit" finds a layout named "Edit". Layouts whose
        /// PluginModeName is null never match, and the result is null when nothing matches.
        /// </summary>
        public PluginLayout2 GetLayout(string pluginModeName) => PluginLayouts.FirstOrDefault(pl => pl.PluginModeName?.EqualsNoCase(pluginModeName) == true);

        /// <summary>
        /// Removes references to parameterName from touch, encoder and generic wheel pages and from
        /// the round and square pages. Matching is case-insensitive and by substring, so removing
        /// "Pan" also clears an entry whose parameter is "PanLeft".
        /// </summary>
        public void RemoveOrphanLinks(string parameterName)
        {
            foreach (var pluginLayout in PluginLayouts)
            {
                foreach (var pluginLayout2TouchPage in pluginLayout.TouchPages)
                {
                    CleanCommands(pluginLayout2TouchPage.Commands, parameterName);
                }

                foreach (var pluginLayout2EncoderPage in pluginLayout.EncoderPages)
                {
                    CleanCommands(pluginLayout2EncoderPage.Adjustments, parameterName);
                    CleanCommands(pluginLayout2EncoderPage.Commands, parameterName);
                }

                foreach (var pluginLayout2WheelPage in pluginLayout.WheelPages)
                {
                    // Only wheel pages whose template name starts with "WheelToolGeneric" are
                    // edited; every other wheel page is left as it is.
                    if (!pluginLayout2WheelPage.TemplateName.StartsWithNoCase("WheelToolGeneric"))
                    {
                        continue;
                    }

                    // This test checks the end of the value, not any substring. A match replaces
                    // the whole Adjustment value with "@None".
                    if (pluginLayout2WheelPage.Parameters.TryGetValue("Adjustment", out var adjustment)
                        && adjustment.EndsWithNoCase(parameterName))
                    {
                        pluginLayout2WheelPage.Parameters["Adjustment"] = "@None";
                    }

                    // The list may use commas or semicolons but is always rejoined with commas,
                    // and empty entries are dropped. For example, "A;Zoom;;B" with parameterName
                    // "zoom" becomes "A,@None,B".
                    if (pluginLayout2WheelPage.Parameters.TryGetValue("Actions", out var actions)
                        && actions.ContainsNoCase(parameterName))
                    {
                        var newActions = new List<string>();
                        var actionComponents = actions.Split(new[]{ ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var actionComponent in actionComponents)
                        {
                            newActions.Add(actionComponent.ContainsNoCase(parameterName) ? "@None" : actionComponent);
                        }
                        pluginLayout2WheelPage.Parameters["Actions"] = string.Join(",", newActions);
                    }
                }

                // These pages are reached once per layout. A repeated pass finds nothing new,
                // because matched slots are already null.
                CleanCommands(pluginLayout.PluginConfiguration.RoundPage.Commands, parameterName);
                CleanCommands(pluginLayout.PluginConfiguration.RoundPage.CommandsFn, parameterName);
                CleanCommands(pluginLayout.PluginConfiguration.SquarePage.Commands, parameterName);
                CleanCommands(pluginLayout.PluginConfiguration.SquarePage.CommandsFn, parameterName);
            }
        }

        /// <summary>
        /// Matching items are set to null rather than removed, so the count and the positions of
        /// the other items stay the same.
        /// </summary>
        private static void CleanCommands(PluginLayout2PageItems pluginLayout2PageItems, string parameterName)
        {
            // List.Contains compares with ordinal, case-sensitive equality, so an action name has
            // to match one of these exactly; "@macro" would not match.
            List<string> badActions = new List<string>
            {
                "@ChangeWorkspace",
                "@ChangeTouchPage",
                "@ChangeEncoderPage",
                "@ChangeWheelPage",
                "@Macro",
                "@MacroAdjustment",
                "@UserMacro",
                "@UserMacroAdjustment"
            };

            for (int i = 0; i < pluginLayout2PageItems.Count; i++)
            {
                // The null-conditional chain skips empty slots and items without a parameter. The
                // comparison with true is needed because the chain yields a nullable bool.
                if (pluginLayout2PageItems[i]?.ActionParameter?.ContainsNoCase(parameterName) == true
                    && badActions.Contains(pluginLayout2PageItems[i]?.ActionName))
                {
                    pluginLayout2PageItems[i] = null;
                }
            }
        }

        /// <summary>
        /// A missing file is a no-op. Errors from the delete are logged and not rethrown.
        /// </summary>
        public void DeleteLocal()
        {
            try
            {
                if (File.Exists(_localFilePath))
                {
                    File.Delete(_localFilePath);
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"Cannot delete XML file '{_localFilePath}'");
            }
        }

        /// <summary>
        /// Helpers.BeginInvoke runs every handler on a thread-pool task and logs what a handler
        /// throws. Handlers must not touch UI controls directly.
        /// </summary>
        public void SendModifiedEvent() => Helpers.BeginInvoke(Modified, this, new EventArgs());

        /// <summary>
        /// Pages and strings added while LoadXml runs would each save here; those saves are
        /// skipped, and the caller saves once after loading.
        /// </summary>
        public bool SaveLocal() => !_ignoreSaveLocal && SaveFile(_localFilePath);

        /// <summary>
        /// The directory is created outside the try block, so an exception there reaches the caller
        /// instead of becoming false.
        /// </summary>
        public bool SaveFile(string xmlFilePath)
        {
            IoHelpers.EnsureFileDirectoryExists(xmlFilePath);

            try
            {
                Tracer.Trace($"Writing XML configuration to '{xmlFilePath}'");
                // FileMode.Create truncates any existing file, and FileShare.None keeps other
                // opens out while the XML is written.
                using (var outputStream = new FileStream(xmlFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    return Save(outputStream);
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "Cannot write XML configuration");
                return false;
            }
        }

        /// <summary>
        /// Produces the same XML as SaveFile, but in memory. It returns null when Save fails or
        /// throws.
        /// </summary>
        public string GetXmlString()
        {
            try
            {
                using (var outputStream = new MemoryStream())
                {
                    if (!Save(outputStream))
                    {
                        return null;
                    }

                    // The writer leaves the stream positioned at its end, so it is rewound before
                    // the StreamReader decodes the bytes back into text.
                    outputStream.Seek(0, SeekOrigin.Begin);
                    using (var reader = new StreamReader(outputStream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "Cannot write XML to string");
                return null;
            }
        }

        /// <summary>
        /// Save itself returns only true; every failure arrives as an exception that SaveFile or
        /// GetXmlString turns into false or null. With CloseOutput set to false, the caller's using
        /// block owns and disposes the stream. Disposing the writer flushes it before the method
        /// returns.
        /// </summary>
        private bool Save(Stream outputStream)
        {
            var xmlSettings = new XmlWriterSettings
            {
                CloseOutput = false,
                Indent = true,
                IndentChars = "    "
            };

            using (var xmlWriter = XmlWriter.Create(outputStream, xmlSettings))
            {
                xmlWriter.WriteStartElement("configuration");

                // The section order written here is not required by the loader, which searches for
                // each section by name wherever it appears.
                PluginInfo.Save(xmlWriter);
                Options.Save(xmlWriter, "options");
                RoundPage.Save(xmlWriter);
                SquarePage.Save(xmlWriter);

                // Save all modes ("modes")
                xmlWriter.WriteStartElement("modes");
                foreach (var pluginLayout in PluginLayouts)
                {
                    pluginLayout.Save(xmlWriter);
                }
                xmlWriter.WriteEndElement(); // modes

                ActionImages.Save(xmlWriter);
                ActionStrings.Save(xmlWriter);

                // Save never writes the "macros" or "user_macros" elements that LoadXml also
                // reads, so macros from those elements are written back under these four names.
                SaveMacroCommands(xmlWriter);
                SaveMacroAdjustments(xmlWriter);
                SaveUserMacroCommands(xmlWriter);
                SaveUserMacroAdjustments(xmlWriter);
                SaveLinks(xmlWriter);

                xmlWriter.WriteEndElement(); // configuration
            }

            return true;
        }

        /// <summary>
        /// These four wrappers pass only the collection that matches the flag; the other argument
        /// is null and never touched.
        /// </summary>
        private void SaveMacroCommands(XmlWriter xmlWriter)
        {
            SaveMacros(xmlWriter, true, MacroCommands, null, "macro_commands");
        }

        private void SaveMacroAdjustments(XmlWriter xmlWriter)
        {
            SaveMacros(xmlWriter, false, null, MacroAdjustments, "macro_adjustments");
        }

        private void SaveUserMacroCommands(XmlWriter xmlWriter)
        {
            SaveMacros(xmlWriter, true, UserMacroCommands, null, "user_macro_commands");
        }

        private void SaveUserMacroAdjustments(XmlWriter xmlWriter)
        {
            SaveMacros(xmlWriter, false, null, UserMacroAdjustments, "user_macro_adjustments");
        }

        /// <summary>
        /// Each macro becomes a "macro" element holding its common attributes and its action
        /// groups: one "actions" group for commands, four groups for adjustments.
        /// </summary>
        private void SaveMacros(
            XmlWriter xmlWriter,
            bool areCommands,
            PluginActionParametersT<PluginMacroCommand> commands,
            PluginActionParametersT<PluginMacroAdjustment> adjustments,
            string mainElementName)
        {
            xmlWriter.WriteStartElement(mainElementName);

            if (areCommands)
            {
                // Only the collection chosen by areCommands is read; passing null for the other
                // one is safe because that branch never runs.
                foreach (var command in commands.GetParameters())
                {
                    xmlWriter.WriteStartElement("macro");
                    SaveCommonAttributes(command);
                    SaveActionItems("actions", command.Actions);
                    xmlWriter.WriteEndElement();
                }
            }
            else
            {
                foreach (var adjustment in adjustments.GetParameters())
                {
                    xmlWriter.WriteStartElement("macro");
                    SaveCommonAttributes(adjustment);
                    SaveActionItems("actionsBefore", adjustment.ActionsBefore);
                    SaveActionItems("actionsLeft", adjustment.ActionsLeft);
                    SaveActionItems("actionsRight", adjustment.ActionsRight);
                    SaveActionItems("actionsReset", adjustment.ActionsReset);
                    xmlWriter.WriteEndElement();
                }
            }

            xmlWriter.WriteEndElement();

            //--------------------------------------------------

            void SaveCommonAttributes(PluginMacroAction macro)
            {
                xmlWriter.WriteAttributeString("name", macro.Value);
                // Written as bool.ToString, which gives "True" or "False". LoadXml reads the
                // attribute with a default of true when it is missing.
                xmlWriter.WriteAttributeString("isCommand", macro.IsCommand.ToString());

                xmlWriter.WriteAttributeStringIfNotEmpty("displayName", macro.DisplayName);
                xmlWriter.WriteAttributeStringIfNotEmpty("groupName", macro.GroupName);
                xmlWriter.WriteAttributeStringIfNotEmpty("superGroupName", macro.SuperGroupName);

                xmlWriter.WriteAttributeStringIfNotEmpty("supportedOs",
                    (ZalbevanOperatingSystem.All == macro.SupportedOs) ? null : macro.SupportedOs.ToString().ToLower());

                // Mode names are joined with commas, and the loader splits them on commas again
                // with SplitCsv.
                if (!macro.ModeNames.IsNullOrEmpty())
                {
                    xmlWriter.WriteAttributeString("modes", string.Join(",", macro.ModeNames));
                }
            }

            //--------------------------------------------------

            void SaveActionItems(string actionItemType, PluginActionItem[] actionItems)
            {
                xmlWriter.WriteStartElement(actionItemType);

                // Every group element is written even when it has no actions, or none was read (a
                // missing group loads as null). The loader therefore finds the group and gets an
                // empty array, not null.
                foreach (var actionItem in actionItems ?? Array.Empty<PluginActionItem>())
                {
                    xmlWriter.WriteStartElement("action");

                    // The parameter is omitted when empty, so the loader reads it back as null.
                    xmlWriter.WriteAttributeString("name", actionItem.Name);
                    xmlWriter.WriteAttributeStringIfNotEmpty("parameter", actionItem.Parameter);

                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Only "name" is always written; the other attributes appear only when non-empty.
        /// LoadLinks reads the same attribute names, and a missing attribute becomes null.
        /// </summary>
        private void SaveLinks(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("links");

            foreach (var linkAction in LinkActions.GetParameters())
            {
                xmlWriter.WriteStartElement("link");

                xmlWriter.WriteAttributeString("name", linkAction.Value);

                xmlWriter.WriteAttributeStringIfNotEmpty("displayName", linkAction.DisplayName);
                xmlWriter.WriteAttributeStringIfNotEmpty("mode", linkAction.ModeName);
                xmlWriter.WriteAttributeStringIfNotEmpty("workspace", linkAction.WorkspaceName);
                xmlWriter.WriteAttributeStringIfNotEmpty("touchPage", linkAction.TouchPageName);
                xmlWriter.WriteAttributeStringIfNotEmpty("encoderPage", linkAction.EncoderPageName);
                xmlWriter.WriteAttributeStringIfNotEmpty("wheelPage", linkAction.WheelPageName);

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement(); //links
        }

        public bool LoadLocal()
        {
            return LoadFile(_localFilePath);
        }

        /// <summary>
        /// A missing file returns false before anything is cleared, so the current state is kept.
        /// Once the file exists, Clear runs first, so a read or parse error leaves the
        /// configuration empty.
        /// </summary>
        public bool LoadFile(string xmlFileName)
        {
            if (!File.Exists(xmlFileName))
            {
                return false;
            }

            Clear();

            try
            {
                // Exceptions from reading the file and from LoadXml, including a missing "modes"
                // element, are caught here and become false.
                var xml = File.ReadAllText(xmlFileName);
                return LoadXml(xml);
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"Cannot read XML from '{xmlFileName}'");
                return false;
            }
        }

        /// <summary>
        /// Steps run in a fixed order: clear, plugin info and name, options, name check, pages,
        /// layouts, images and strings, macros, links. A false return from the name check comes
        /// after options and plugin info are already loaded. Exceptions, such as a missing "modes"
        /// element, are not caught here.
        /// </summary>
        public bool LoadXml(string xml)
        {
            _ignoreSaveLocal = true;

            try
            {
                Clear();
                PluginInfo.Load(xml);

                // When PluginInfo does not supply a name, the "pluginName" attribute of the first
                // "configuration" element is used instead. If both are missing, Name stays empty
                // and only a warning is logged.
                if (string.IsNullOrEmpty(PluginInfo.Name))
                {
                    Tracer.Trace($"No plugin name, reading 'configuration' tag");

                    using (var textReader = new StringReader(xml))
                    using (var xmlReader = XmlReader.Create(textReader))
                    {
                        if (!xmlReader.ReadToFollowing("configuration"))
                        {
                            Tracer.Warning("'configuration' tag not found");
                        }
                        else
                        {
                            var name = xmlReader.GetAttribute("pluginName");
                            if (string.IsNullOrEmpty(name))
                            {
                                Tracer.Warning("'configuration/pluginName' attribute not found");
                            }
                            else
                            {
                                Tracer.Trace($"Plugin name is '{name}'");
                                PluginInfo.Name = name;
                            }
                        }
                    }
                }

                Options.Load(xml, "options");

                // This runs after the name fallback because VerifyPluginName compares Name, not
                // the XML itself.
                if (!VerifyPluginName(xml))
                {
                    return false;
                }

                RoundPage.Load(xml);
                SquarePage.Load(xml);

                // With a plugin, its mode names decide which layouts exist, even if the XML lists
                // different ones.
                var modeNames = Plugin?.GetPluginModeNames() ?? ReadModeNames(xml);

                foreach (var modeName in modeNames)
                {
                    var pluginLayout = new PluginLayout2(this, Name, modeName);
                    PluginLayouts.Add(pluginLayout);
                    // Each layout gets the whole XML string and reads its own part from it.
                    pluginLayout.Read(xml);
                }

                ActionImages.Load(xml);
                ActionStrings.Load(xml);

                // The four calls with a type flag clear their collection before reading. "macros"
                // and "user_macros" are read next and add to the same collections without
                // clearing, so entries from both element styles end up together.
                LoadMacroCommands(xml);
                LoadMacroAdjustments(xml);
                LoadUserMacroCommands(xml);
                LoadUserMacroAdjustments(xml);
                LoadMacros(xml);
                LoadUserMacros(xml);
                LoadLinks(xml);

                return true;
            }
            finally
            {
                _ignoreSaveLocal = false;
            }
        }

        /// <summary>
        /// After finding "modes", the loop runs to the end of the document rather than stopping at
        /// its closing tag. Every later element named "mode" (compared case-insensitively) adds its
        /// name attribute, and a missing attribute adds null.
        /// </summary>
        private string[] ReadModeNames(string xml)
        {
            var modeNames = new List<string>();

            using (var textReader = new StringReader(xml))

            using (var xmlReader = new XmlTextReader(textReader))
            {
                if (!xmlReader.ReadToFollowing("modes"))
                {
                    // This exception is not caught in LoadXml; LoadFile turns it into false.
                    throw new Exception("'modes' tag not found");
                }

                while (xmlReader.Read())
                {
                    if ((xmlReader.NodeType == XmlNodeType.Element) && xmlReader.Name.EqualsNoCase("mode"))
                    {
                        var modeName = xmlReader.GetAttribute("name");
                        modeNames.Add(modeName);
                    }
                }
            }

            return modeNames.ToArray();
        }

        /// <summary>
        /// Returns true when there is no plugin. Otherwise it needs a "configuration" element and a
        /// case-insensitive match between Name and Plugin.Name, so "Demo" against "demo" passes. A
        /// null Name fails the check.
        /// </summary>
        private bool VerifyPluginName(string xml)
        {
            if (Plugin == null)
            {
                return true;
            }

            using (var textReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(textReader))
            {
                if (!xmlReader.ReadToFollowing("configuration"))
                {
                    Tracer.Error($"'configuration' tag not found");
                    return false;
                }
                else if (Name?.EqualsNoCase(Plugin.Name) == true)
                {
                    return true;
                }

                Tracer.Error($"Wrong plugin name '{Name}', expected '{Plugin.Name}'");
            }

            return false;
        }

        /// <summary>
        /// "macros" holds commands and adjustments side by side. Each one is sorted by its
        /// isCommand attribute, which defaults to true when missing.
        /// </summary>
        private void LoadMacros(string xml)
        {
            LoadMacros(xml, MacroCommands, MacroAdjustments, "macros");
        }

        private void LoadUserMacros(string xml)
        {
            LoadMacros(xml, UserMacroCommands, UserMacroAdjustments, "user_macros");
        }

        /// <summary>
        /// Unlike the overload with a type flag, this one neither clears the collections nor
        /// rejects any macro type. A missing section returns without logging.
        /// </summary>
        private void LoadMacros(
            string xml,
            PluginActionParametersT<PluginMacroCommand> commands,
            PluginActionParametersT<PluginMacroAdjustment> adjustments,
            string mainElementName)
        {
            var mainXml = "";
            using (var textReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(textReader))
            {
                if (!xmlReader.ReadToFollowing(mainElementName))
                {
                    return;
                }

                // Copying the section's outer XML confines the macro search to this section, so
                // "macro" elements elsewhere in the file are not picked up.
                mainXml = xmlReader.ReadOuterXml();
            }

            using (var stringReader = new StringReader(mainXml))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                while (xmlReader.ReadToCurrentOrFollowing("macro"))
                {
                    var macroName = xmlReader.GetAttribute("name");

                    if (string.IsNullOrEmpty(macroName))
                    {
                        Tracer.Warning("No macro name");
                        // Read moves the reader off this nameless element before the next search.
                        xmlReader.Read();
                        continue;
                    }

                    var isCommand = xmlReader.GetAttribute("isCommand", true);

                    var displayName = xmlReader.GetAttribute("displayName") ?? macroName?.MakeDisplayName();
                    var groupName = xmlReader.GetAttribute("groupName");
                    var superGroupName = xmlReader.GetAttribute("superGroupName");
                    var modeNames = xmlReader.GetAttribute("modes");
                    var supportedOsString = xmlReader.GetAttribute("supportedOs");
                    // An empty or unrecognized 'supportedOs' value gives the same result as a
                    // missing one. Only "win" and "mac" are matched, case-insensitively. Save
                    // leaves the attribute out for ZalbevanOperatingSystem.All, so the written text
                    // is the lower-cased enum name.
                    var supportedOs = (ZalbevanOperatingSystem)(string.IsNullOrEmpty(supportedOsString) ? 255
                        : supportedOsString.EqualsNoCase("win") ? 1
                        : supportedOsString.EqualsNoCase("mac") ? 2 : 255);

                    // ReadOuterXml moves the reader past this macro's end tag. This is why the
                    // next search finds the following sibling and does not descend into this
                    // macro's actions. All attributes must be read before this call.
                    var macroXml = xmlReader.ReadOuterXml();

                    if (isCommand)
                    {
                        // Parse actions

                        var actions = ReadActionItemsGroup(macroXml, "actions")
                            ?? ReadActionItems(macroXml);

                        // Create command

                        var command = new PluginMacroCommand
                        (
                            macroName,
                            displayName,
                            groupName,
                            superGroupName,
                            supportedOs,
                            modeNames?.SplitCsv(new[] { ',' }),
                            actions
                        );

                        commands.Add(command);
                    }
                    else
                    {
                        // Parse actions

                        var actionsBefore = ReadActionItemsGroup(macroXml, "actionsBefore");
                        var actionsLeft = ReadActionItemsGroup(macroXml, "actionsLeft");
                        var actionsRight = ReadActionItemsGroup(macroXml, "actionsRight");
                        var actionsReset = ReadActionItemsGroup(macroXml, "actionsReset");

                        // Create adjustment

                        var adjustment = new PluginMacroAdjustment
                        (
                            macroName,
                            displayName,
                            groupName,
                            superGroupName,
                            supportedOs,
                            modeNames?.SplitCsv(new[] { ',' }),
                            actionsBefore,
                            actionsLeft,
                            actionsRight,
                            actionsReset
                        );

                        adjustments.Add(adjustment);
                    }
                }
            }

            //--------------------------------------------------

            PluginActionItem[] ReadActionItemsGroup(string groupXml, string actionItemType)
            {
                using (var groupReader = new StringReader(groupXml))
                using (var groupXmlReader = XmlReader.Create(groupReader))
                {
                    if (!groupXmlReader.ReadToFollowing(actionItemType))
                    {
                        Tracer.Warning($"Cannot find action type '{actionItemType}'");
                        return null;
                    }

                    var actionsXml = groupXmlReader.ReadOuterXml();
                    return ReadActionItems(actionsXml);
                }
            }

            //--------------------------------------------------

            PluginActionItem[] ReadActionItems(string actionsXml)
            {
                var actionItems = new List<PluginActionItem>();

                using (var actionsReader = new StringReader(actionsXml))
                using (var actionsXmlReader = XmlReader.Create(actionsReader))
                {
                    while (actionsXmlReader.ReadToFollowing("action"))
                    {
                        var actionName = actionsXmlReader.GetAttribute("name");
                        var actionParameter = actionsXmlReader.GetAttribute("parameter");

                        if (string.IsNullOrEmpty(actionName))
                        {
                            Tracer.Warning("No action name");
                        }
                        else
                        {
                            actionItems.Add(new PluginActionItem(actionName, actionParameter));
                        }
                    }
                }

                return actionItems.ToArray();
            }
        }

        private void LoadMacroCommands(string xml)
        {
            LoadMacros(xml, true, MacroCommands, null, "macro_commands");
        }

        private void LoadMacroAdjustments(string xml)
        {
            LoadMacros(xml, false, null, MacroAdjustments, "macro_adjustments");
        }

        private void LoadUserMacroCommands(string xml)
        {
            LoadMacros(xml, true, UserMacroCommands, null, "user_macro_commands");
        }

        private void LoadUserMacroAdjustments(string xml)
        {
            LoadMacros(xml, false, null, UserMacroAdjustments, "user_macro_adjustments");
        }

        /// <summary>
        /// Clears the target collection first, so a missing section leaves it empty. A macro whose
        /// isCommand differs from areCommands is skipped. The attribute's default equals
        /// areCommands, so a macro without it is always accepted.
        /// </summary>
        private void LoadMacros(
            string xml,
            bool areCommands,
            PluginActionParametersT<PluginMacroCommand> commands,
            PluginActionParametersT<PluginMacroAdjustment> adjustments,
            string mainElementName)
        {
            //--------------------------------------------------
            //---
            //--- Read macros
            //---
            //--------------------------------------------------

            if (areCommands)
            {
                commands.Clear();
            }
            else
            {
                adjustments.Clear();
            }

            var mainXml = "";
            using (var textReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(textReader))
            {
                if (!xmlReader.ReadToFollowing(mainElementName))
                {
                    Tracer.Trace($"'{mainElementName}' tag not found");
                    return;
                }

                mainXml = xmlReader.ReadOuterXml();
            }

            using (var stringReader = new StringReader(mainXml))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                while (xmlReader.ReadToCurrentOrFollowing("macro"))
                {
                    var macroName = xmlReader.GetAttribute("name");

                    if (string.IsNullOrEmpty(macroName))
                    {
                        Tracer.Warning("No macro name");
                        xmlReader.Read();
                        continue;
                    }

                    var isCommand = xmlReader.GetAttribute("isCommand", areCommands);
                    // For example, a macro with isCommand="True" inside "macro_adjustments" is
                    // logged and skipped.
                    if (isCommand != areCommands)
                    {
                        Tracer.Warning($"Macro '{macroName}' type mismatch");
                        xmlReader.Read();
                        continue;
                    }

                    var displayName = xmlReader.GetAttribute("displayName") ?? macroName?.MakeDisplayName();
                    var groupName = xmlReader.GetAttribute("groupName");
                    var superGroupName = xmlReader.GetAttribute("superGroupName");
                    var modeNames = xmlReader.GetAttribute("modes");
                    var supportedOsString = xmlReader.GetAttribute("supportedOs");
                    var supportedOs = (ZalbevanOperatingSystem)(string.IsNullOrEmpty(supportedOsString) ? 255
                        : supportedOsString.EqualsNoCase("win") ? 1
                        : supportedOsString.EqualsNoCase("mac") ? 2 : 255);

                    var macroXml = xmlReader.ReadOuterXml();

                    if (areCommands)
                    {
                        // Parse actions

                        var actions = ReadActionItemsGroup(macroXml, "actions")
                            ?? ReadActionItems(macroXml);

                        // Create command

                        var command = new PluginMacroCommand
                        (
                            macroName,
                            displayName,
                            groupName,
                            superGroupName,
                            supportedOs,
                            modeNames?.SplitCsv(new[] { ',' }),
                            actions
                        );

                        commands.Add(command);
                    }
                    else
                    {
                        // Parse actions

                        var actionsBefore = ReadActionItemsGroup(macroXml, "actionsBefore");
                        var actionsLeft = ReadActionItemsGroup(macroXml, "actionsLeft");
                        var actionsRight = ReadActionItemsGroup(macroXml, "actionsRight");
                        var actionsReset = ReadActionItemsGroup(macroXml, "actionsReset");

                        // Create adjustment

                        var adjustment = new PluginMacroAdjustment
                        (
                            macroName,
                            displayName,
                            groupName,
                            superGroupName,
                            supportedOs,
                            modeNames?.SplitCsv(new[] { ',' }),
                            actionsBefore,
                            actionsLeft,
                            actionsRight,
                            actionsReset
                        );

                        adjustments.Add(adjustment);
                    }
                }
            }

            //--------------------------------------------------

            PluginActionItem[] ReadActionItemsGroup(string groupXml, string actionItemType)
            {
                using (var groupReader = new StringReader(groupXml))
                using (var groupXmlReader = XmlReader.Create(groupReader))
                {
                    if (!groupXmlReader.ReadToFollowing(actionItemType))
                    {
                        Tracer.Warning($"Cannot find action type '{actionItemType}'");
                        return null;
                    }

                    var actionsXml = groupXmlReader.ReadOuterXml();
                    return ReadActionItems(actionsXml);
                }
            }

            //--------------------------------------------------

            PluginActionItem[] ReadActionItems(string actionsXml)
            {
                var actionItems = new List<PluginActionItem>();

                using (var actionsReader = new StringReader(actionsXml))
                using (var actionsXmlReader = XmlReader.Create(actionsReader))
                {
                    while (actionsXmlReader.ReadToFollowing("action"))
                    {
                        var actionName = actionsXmlReader.GetAttribute("name");
                        var actionParameter = actionsXmlReader.GetAttribute("parameter");

                        if (string.IsNullOrEmpty(actionName))
                        {
                            Tracer.Warning("No action name");
                        }
                        else
                        {
                            actionItems.Add(new PluginActionItem(actionName, actionParameter));
                        }
                    }
                }

                return actionItems.ToArray();
            }
        }

        /// <summary>
        /// Only the first "links" element is used. XNode.ReadFrom loads it whole, and its reader
        /// walks just that subtree. A missing section is only a warning. LinkActions is not cleared
        /// here because LoadXml's Clear already emptied it.
        /// </summary>
        private void LoadLinks(string xml)
        {
            using (var stringReader = new StringReader(xml))
            using (var xmlReader = new XmlTextReader(stringReader))
            {
                if (!xmlReader.ReadToFollowing("links"))
                {
                    Tracer.Warning("'links' tag not found");
                    return;
                }

                var x = XNode.ReadFrom(xmlReader).CreateReader();

                while (x.Read())
                {
                    // Element names are compared case-insensitively, so "Link" is accepted as well
                    // as "link".
                    if ((x.NodeType == XmlNodeType.Element) && (x.Name.EqualsNoCase("link")))
                    {
                        var linkName = x.GetAttribute("name");
                        var displayName = x.GetAttribute("displayName") ?? linkName?.MakeDisplayName();
                        var modeName = x.GetAttribute("mode");
                        var workspaceName = x.GetAttribute("workspace");
                        var touchPageName = x.GetAttribute("touchPage");
                        var encoderPageName = x.GetAttribute("encoderPage");
                        var wheelPageName = x.GetAttribute("wheelPage");

                        var linkAction = new PluginLinkAction(
                            linkName, displayName,
                            modeName, workspaceName, touchPageName, encoderPageName, wheelPageName);

                        // Links that fail PluginLinkAction.IsValid are logged and left out, and
                        // the loop moves on to the next node.
                        if (!linkAction.IsValid())
                        {
                            Tracer.Warning($"One or more attributes are missing for link '{linkName}'");
                            continue;
                        }

                        LinkActions.Add(linkAction);
                    }
                }
            }
        }

        #region Config file helpers

        /// <summary>
        /// Assigned only by SetConfigurationFilePath, and read by DeleteLocal, SaveLocal and
        /// LoadLocal.
        /// </summary>
        private string _localFilePath;

        /// <summary>
        /// Appended after the plugin name and optional "_30_", for example "DemoConfiguration.xml"
        /// or "Demo_30_Configuration.xml".
        /// </summary>
        public const string ConfigurationFileNamePostfix = "Configuration.xml";

        /// <summary>
        /// The path is set in the constructor, before any XML gives Name, so the plugin's name is
        /// taken first. With neither, the file name falls back to the postfix alone, for example
        /// "Configuration.xml". Zalbevan 3.0 devices get "_30_" between the name and the postfix.
        /// </summary>
        public string GetConfigurationFileName() => $"{Plugin?.Name ?? Name}{(DeviceType.IsZalbevan30() ? "_30_" : "")}{ConfigurationFileNamePostfix}";

        /// <summary>
        /// The file sits in a "Layouts2" folder under the data directory, which is created if
        /// needed. The path is computed once, so a later change to Name does not move the file.
        /// </summary>
        private void SetConfigurationFilePath()
        {
            var directoryName = Path.Combine(Helpers.GetZalbevanDataDirectory(), "Layouts2");
            IoHelpers.EnsureDirectoryExists(directoryName);

            _localFilePath = Path.Combine(directoryName, GetConfigurationFileName());
        }

        #endregion
    }
}
