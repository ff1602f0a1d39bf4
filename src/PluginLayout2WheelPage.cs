/*
 * Layout item for a wheel page, built from a template name and a string parameter map.
 * ModifyParameter changes only keys that already exist and announces each change through
 * ParameterModified, raised by Helpers.BeginInvoke; SaveContent writes the template attribute and,
 * when there are any, a parameters element with one key/value child per entry.
 */
namespace Zalbevan
{
	using System;
	using System.Collections.Generic;
	using System.Xml;

	public class PluginLayout2WheelPage : PluginLayout2Item
	{
		public string TemplateName { get; }

		public PluginLayout2WheelPage(string name, string displayName, string templateName, Dictionary<string, string> parameters)
			: base("wheel_page", name, displayName)
		{
			this.TemplateName = templateName;
			// The Parameters initializer has already run by this point, so the dictionary exists
			// and is refilled from the caller's map.
			this.Parameters.Clear();
			this.Parameters.AddRange(parameters);
		}

		public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

		public class WheelPageParameterModifiedEventArgs : EventArgs
		{
			public string ParameterName { get; }

			public WheelPageParameterModifiedEventArgs(string parameterName)
			{
				this.ParameterName = parameterName;
			}
		}

		public event EventHandler<WheelPageParameterModifiedEventArgs> ParameterModified;

		public void ModifyParameter(string parameterName, string parameterValue)
		{
			// Unknown names are never added; they only produce a warning, so the parameter set is
			// fixed at construction.
			if (this.Parameters.ContainsKey(parameterName))
			{
				this.Parameters[parameterName] = parameterValue;

				// Copying the event to a local keeps a handler that unsubscribes between the check
				// and the call from causing a null invocation.
				var parameterModified = this.ParameterModified;

				if (parameterModified != null)
				{
					Helpers.BeginInvoke(parameterModified, this, new WheelPageParameterModifiedEventArgs(parameterName));
				}
				return;
			}

			Tracer.Warning($"Cannot change wheel tool parameter '{parameterName}' to '{parameterValue}'");
		}

		protected override void SaveContent(XmlWriter xmlWriter)
		{
			xmlWriter.WriteAttributeString("template", this.TemplateName);

			// The parameters element is omitted when the map is empty.
			if (this.Parameters.Count > 0)
			{
				xmlWriter.WriteStartElement("parameters");
				foreach (var parameter in this.Parameters)
				{
					xmlWriter.WriteStartElement("parameter");
					xmlWriter.WriteAttributeString("key", parameter.Key);
					xmlWriter.WriteAttributeString("value", parameter.Value);
					xmlWriter.WriteEndElement();
				}

				xmlWriter.WriteEndElement();
			}
		}
	}
}
