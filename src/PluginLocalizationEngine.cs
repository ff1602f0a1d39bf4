namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Xml.Linq;

    /// <summary>
    /// Translates a plugin's English strings to the current UI language. Translations come from an
    /// XLIFF file embedded in the plugin assembly and named after the culture, "de-DE.xliff" or
    /// "de.xliff" (see XliffFileWriter); a string without a translation stays as it is.
    /// </summary>
    public class PluginLocalizationEngine
    {
        private readonly Dictionary<String, String> _strings = new Dictionary<String, String>();

        public CultureInfo CurrentCultureInfo { get; } = CultureInfo.CurrentUICulture;

        public PluginLocalizationEngine(Assembly assembly)
        {
            // The invariant culture has an empty name and would match any XLIFF file.
            if (String.IsNullOrEmpty(this.CurrentCultureInfo.Name))
            {
                return;
            }

            var resourceName = assembly.FindFile(this.CurrentCultureInfo.Name + ".xliff") ?? assembly.FindFile(this.CurrentCultureInfo.TwoLetterISOLanguageName + ".xliff");
            if (resourceName == null)
            {
                return;
            }

            foreach (var unit in XDocument.Parse(assembly.ReadTextFile(resourceName)).Descendants())
            {
                var source = unit.Element(unit.Name.Namespace + "source")?.Value;
                var target = unit.Element(unit.Name.Namespace + "target")?.Value;
                if (unit.Name.LocalName == "trans-unit" && !String.IsNullOrEmpty(source) && !String.IsNullOrEmpty(target))
                {
                    this._strings[source] = target;
                }
            }
        }

        public String GetString(String text) => text != null && this._strings.TryGetValue(text, out var translation) ? translation : text;
    }
}
