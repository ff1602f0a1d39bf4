/*
 * Checks a plugin configuration XML string and reports every problem through Tracer.Error while
 * counting them. Verify makes four passes over the whole string, and each pass opens its own
 * XmlReader: modes, aliases, actions, then layouts. The passes share name lists. Mode passes
 * record the layouts they need, action passes record the command and adjustment names, and layout
 * passes look those names up. A final step compares the required layouts with the ones found. An
 * error never stops verification, so one run reports as many problems as it can.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;

    internal class PluginConfigurationVerifier
    {
        //
        private Int32 _verificationErrorsCount = 0;
        //
        private readonly List<String> _modeNames = new List<String>();
        /// <summary>
        /// Layout names required by modes that have no nested mode; each one must appear in
        /// _layoutNames by the end of Verify.
        /// </summary>
        private readonly List<String> _requiredLayoutNames = new List<String>();
        private readonly List<String> _aliasNames = new List<String>();
        private readonly List<String> _groupNames = new List<String>();
        /// <summary>
        /// Seeded with the generic command names, then grows with group commands and with "Reset"
        /// plus the name of every adjustment that has hasReset.
        /// </summary>
        private readonly List<String> _commandNames = new List<String>();
        private readonly List<String> _adjustmentNames = new List<String>();
        private readonly List<String> _layoutNames = new List<String>();
        //
        public void Verify(string xml)
        {
            // Only the error count is reset here; the name lists keep whatever earlier calls
            // added.
            this._verificationErrorsCount = 0;
            //
            this.VerifyModes(xml);
            // Aliases must be collected before layouts are checked because VerifyControls accepts
            // a known alias name wherever a control code is expected. For the same reason, an
            // alias can only use aliases defined before it. Actions come before layouts because
            // layout entries are looked up in the action name lists.
            this.VerifyAliases(xml);
            this.VerifyActions(xml);
            this.VerifyLayouts(xml);
            //
            foreach (var layoutName in this._requiredLayoutNames)
            {
                // This check can only run after VerifyLayouts has collected every layout name.
                if (!this._layoutNames.Contains(layoutName))
                {
                    this.AddError("Required '" + layoutName + "' layout not found");
                }
            }
            //
            if (this._verificationErrorsCount == 0)
            {
                Tracer.Trace("No errors found in XML");
            }
            else
            {
                Tracer.Error(String.Format("{0} error(s) found in XML", this._verificationErrorsCount));
            }
        }
        //
        private void VerifyModes(String xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                // A missing modes element counts as one error, and no layout becomes required.
                if (!reader.ReadToFollowing("modes"))
                {
                    this.AddError("<modes> tag is missing");
                    return;
                }
                // ReadOuterXml in HasSubModes moves the reader past the whole current mode, so
                // modes nested inside another mode are never visited by this loop themselves.
                while (reader.ReadToCurrentOrFollowing("mode"))
                {
                    //
                    bool HasSubModes()
                    {
                        var subXml = reader.ReadOuterXml();
                        using (var subReader = XmlReader.Create(new StringReader(subXml)))
                        {
                            // subReader starts before the outer mode element, so the first match
                            // is the mode itself and the second one a nested mode.
                            return subReader.ReadToFollowing("mode") && subReader.ReadToFollowing("mode");
                        }
                    }
                    // Attributes are read before HasSubModes runs because that call moves the
                    // reader off this element.
                    var modeName = reader.GetAttribute("name");
                    // A mode without layoutName requires a layout of its own name; for example,
                    // <mode name="Edit"/> requires a layout named "Edit".
                    var layout = reader.GetAttribute("layoutName") ?? modeName;
                    //
                    this.CheckName(modeName, "Mode");
                    if (!HasSubModes())
                    {
                        // Only modes with no nested mode require a layout.
                        this._requiredLayoutNames.Add(layout);
                    }
                    // A null or empty name has already been reported by CheckName, but it still
                    // goes through the duplicate check, so a second unnamed mode also reports a
                    // multiple definition.
                    if (this._modeNames.Contains(modeName))
                    {
                        this.AddError("Mode '" + modeName + "': multiple definition");
                    }
                    else
                    {
                        this._modeNames.Add(modeName);
                    }
                }
            }
        }
        //
        private void VerifyAliases(String xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                // Aliases are optional, so there is no missing-section error. The search covers
                // the whole document rather than one container element.
                while (reader.ReadToFollowing("alias"))
                {
                    var aliasName = reader.GetAttribute("name");
                    var controls = reader.GetAttribute("controls");
                    //
                    this.CheckName(aliasName, "Alias");
                    //
                    var itemPrefix = "Alias '" + aliasName + "'";
                    if (this._aliasNames.Contains(aliasName))
                    {
                        this.AddError(itemPrefix + ": multiple definition");
                    }
                    else
                    {
                        this._aliasNames.Add(aliasName);
                    }
                    //
                    this.VerifyControls(itemPrefix, aliasName, controls);
                }
            }
        }
        //
        private void VerifyActions(String xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                // Without an actions element, the generic names below are not loaded either, so
                // layout entries then fail the lookup unless the lists already hold names from an
                // earlier call.
                if (!reader.ReadToFollowing("actions"))
                {
                    this.AddError("<actions> tag is missing");
                    return;
                }
                //
                this._commandNames.AddRange(GenericActions.GetActionNames(true));
                this._adjustmentNames.AddRange(GenericActions.GetActionNames(false));
                //
                while (reader.ReadToCurrentOrFollowing("group"))
                {
                    // Groups are identified by their displayName attribute, not by a name
                    // attribute.
                    var groupName = reader.GetAttribute("displayName");
                    this.CheckName(groupName, "Group");
                    if (this._groupNames.Contains(groupName))
                    {
                        this.AddError("Group '" + groupName + "': multiple definitions");
                    }
                    else
                    {
                        this._groupNames.Add(groupName);
                    }
                    //
                    var groupXml = reader.ReadOuterXml();
                    // The group's XML is read three times, once per tag. Double actions go into
                    // the adjustment list, so a double and an adjustment with the same name
                    // conflict.
                    this.VerifyGroupActions(groupName, groupXml, "command", true);
                    this.VerifyGroupActions(groupName, groupXml, "adjustment", false);
                    this.VerifyGroupActions(groupName, groupXml, "double", false);
                }
            }
        }
        //
        private void VerifyGroupActions(string groupName, string modeXml, string tagName, bool isCommand)
        {
            // Returns the shared list itself, so names added below persist for later groups and
            // for the layout checks.
            var pluginActions = this.GetPluginActionNames(isCommand);
            using (var subReader = XmlReader.Create(new StringReader(modeXml)))
            {
                while (subReader.ReadToFollowing(tagName))
                {
                    var actionName = subReader.GetAttribute("name");
                    //
                    var hasReset = subReader.GetAttribute("hasReset", false);
                    if (isCommand && hasReset)
                    {
                        // hasReset is only meaningful on adjustments and doubles; on a command it
                        // is an error.
                        this.AddError("Group '" + groupName + "' " + tagName + " '" + actionName + "': 'hasReset' attribute not possible");
                    }
                    if (!isCommand && hasReset)
                    {
                        // For example, an adjustment "Volume" with hasReset adds the command
                        // "ResetVolume", and an existing command of that name is reported instead.
                        var resetCommandName = "Reset" + actionName;
                        if (this._commandNames.Contains(resetCommandName))
                        {
                            this.AddError("Group '" + groupName + "' " + tagName + " '" + actionName + "': reset command already exists");
                        }
                        else
                        {
                            this._commandNames.Add(resetCommandName);
                        }
                    }
                    //
                    this.CheckName(actionName, "Action");
                    // The list is shared across all groups, so a name repeated in a different
                    // group is also a duplicate.
                    if (pluginActions.Contains(actionName))
                    {
                        this.AddError("Group '" + groupName + "' " + tagName + " '" + actionName + "': multiple definitions");
                    }
                    else
                    {
                        pluginActions.Add(actionName);
                    }
                }
            }
        }
        //
        private void VerifyLayouts(String xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                while (reader.ReadToCurrentOrFollowing("layout"))
                {
                    var layoutName = reader.GetAttribute("name");
                    this.CheckName(layoutName, "Layout");
                    //
                    if (this._layoutNames.Contains(layoutName))
                    {
                        this.AddError("Layout '" + layoutName + "': multiple definitions");
                    }
                    else
                    {
                        this._layoutNames.Add(layoutName);
                    }
                    //
                    var layoutXml = reader.ReadOuterXml();
                    // Layouts check only command and adjustment entries; double tags are not read
                    // here.
                    this.VerifyLayoutActions(layoutName, layoutXml, "command", true);
                    this.VerifyLayoutActions(layoutName, layoutXml, "adjustment", false);
                }
            }
        }
        //
        private void VerifyLayoutActions(string layoutName, string modeXml, string tagName, bool isCommand)
        {
            // Layout entries only look names up in this list and never add to it.
            var pluginActions = this.GetPluginActionNames(isCommand);
            // Tracks the names already used within this layout and tag. A repeat is allowed only
            // when the repeated entry carries a parameter attribute; for example, a second
            // "Volume" with parameter="A" passes, and a second one without a parameter is
            // reported.
            var parametrizedPluginActions = new List<string>();
            using (var subReader = XmlReader.Create(new StringReader(modeXml)))
            {
                while (subReader.ReadToFollowing(tagName))
                {
                    var actionName = subReader.GetAttribute("name");
                    var parameter = subReader.GetAttribute("parameter");
                    var defaultControls = subReader.GetAttribute("defaultControls");
                    var otherControls = subReader.GetAttribute("otherControls");
                    //
                    this.CheckName(actionName, "Action");
                    //
                    if (!pluginActions.Contains(actionName))
                    {
                        this.AddError("Layout '" + layoutName + "' " + tagName + " '" + actionName + "': action not found");
                    }
                    if (parametrizedPluginActions.Contains(actionName))
                    {
                        if (parameter == null)
                        {
                            this.AddError("Layout '" + layoutName + "' " + tagName + " '" + actionName + "': multiple definitions");
                        }
                    }
                    else
                    {
                        parametrizedPluginActions.Add(actionName);
                    }
                    var itemPrefix = "Layout '" + layoutName + "' " + tagName;
                    // At least one of defaultControls or otherControls must be present. Both are
                    // checked when present.
                    if (defaultControls == null && otherControls == null)
                    {
                        this.AddError(itemPrefix + " '" + actionName + "': no controls defined for this " + tagName);
                    }
                    this.VerifyControls(itemPrefix, actionName, defaultControls);
                    this.VerifyControls(itemPrefix, actionName, otherControls);
                }
            }
        }
        //
        private void VerifyControls(string itemPrefix, string itemName, string controls)
        {
            // Controls form a semicolon-separated list of comma-separated items, such as
            // "code,mod1,mod2;code2". The first item of each entry is the control and the rest are
            // modifiers.
            foreach (var control in controls.SplitCsv(';'))
            {
                var parts = control.SplitCsv(',');
                //
                var controlCode = parts[0];
                // The control is accepted if it resolves to a device control code or names an
                // alias collected so far.
                if (controlCode.GetDeviceControlCode() == DeviceControlCode.None && !this._aliasNames.Contains(controlCode))
                {
                    this.AddError(itemPrefix + " '" + itemName + "': unknown control '" + controlCode + "'");
                }
                //
                for (int i = 1; i < parts.Length; i++)
                {
                    var modifier = parts[i];
                    if (modifier.GetDeviceControlModifier() == DeviceControlModifier.None)
                    {
                        this.AddError(itemPrefix + " '" + itemName + "': unknown modifier '" + modifier + "'");
                    }
                }
            }
        }
        //
        private void AddError(string errorMessage)
        {
            // Every problem goes through this method, so the final count matches the number of
            // traced errors.
            Tracer.Error(errorMessage);
            this._verificationErrorsCount++;
        }
        //
        private void CheckName(string name, string prefix)
        {
            // A null and an empty name are treated the same, and the caller still continues with
            // that name.
            if (string.IsNullOrEmpty(name))
            {
                this.AddError(prefix + " without a name");
            }
        }
        //
        private List<String> GetPluginActionNames(bool isCommand) => isCommand ? this._commandNames : this._adjustmentNames;

    }
}
