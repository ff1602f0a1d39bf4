/*
 * Base for layout pages that keep a second item set, CommandsFn, chosen instead of Commands while
 * the function key is pressed. Clear, AddMissingItems, SaveContent and Load each handle both sets,
 * and SaveLocal passes persistence to the plugin configuration.
 */
namespace Zalbevan
{
	using System;
	using System.IO;
	using System.Xml;

	public abstract class PluginLayout2FnPage : PluginLayout2Page
	{
		private readonly PluginConfiguration2 _pluginConfiguration;

		public PluginLayout2PageItems CommandsFn { get; }

		public PluginLayout2FnPage(string tagName, int itemsCount, PluginConfiguration2 pluginConfiguration)
			: base(tagName, itemsCount)
		{
			this._pluginConfiguration = pluginConfiguration;
			this.CommandsFn = new PluginLayout2PageItems("commands_fn", itemsCount);
		}

		public PluginLayout2PageItems GetPageItems(Boolean isFunctionPressed)
			=> isFunctionPressed ? this.CommandsFn : this.Commands;

		public override void Clear()
		{
			base.Clear();
			this.CommandsFn.Clear();
			// Refilling after Clear leaves the Fn set at its full item count rather than empty.
			this.AddMissingItems(this.CommandsFn);
		}

		public void SaveLocal() => this._pluginConfiguration.SaveLocal();

		public override bool AddMissingItems()
		{
			// Both calls run before combining, so the Fn set is always filled; using || directly
			// on the calls would skip the second whenever the first reported a change.
			var changed1 = base.AddMissingItems();
			var changed2 = this.AddMissingItems(this.CommandsFn);
			var changed = changed1 || changed2;
			return changed;
		}

		protected override void SaveContent(XmlWriter xmlWriter)
		{
			base.SaveContent(xmlWriter);
			this.CommandsFn.Save(xmlWriter);
		}

		public Boolean Load(String xml)
		{
			using var textReader = new StringReader(xml);
			using var xmlReader = XmlReader.Create(textReader);
			// When the page tag is missing, a warning is logged and both sets stay unchanged.
			if (!xmlReader.ReadToFollowing(this._tagName))
			{
				Tracer.Warning($"'{this._tagName}' tag not found");
				return false;
			}

			// Each set's Read receives the whole page element.
			var outerXml = xmlReader.ReadOuterXml();
			this.Commands.Read(outerXml);
			this.CommandsFn.Read(outerXml);
			return true;
		}
	}
}
