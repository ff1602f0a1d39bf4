/*
 * Layout item describing a workspace: lists of touch, encoder and wheel page names, an optional
 * activation action with its parameter, and customizable and permanent flags. Init sets all of
 * these, Update copies the display name and page lists from another workspace, and SaveContent
 * writes everything as attributes, joining each page list with commas.
 */
namespace Zalbevan
{
	using System;
	using System.Collections.Generic;
	using System.Xml;

	public class PluginLayout2Workspace : PluginLayout2Item
	{
		public List<String> TouchPages { get; } = new List<String>();

		public List<String> EncoderPages { get; } = new List<String>();

		public List<String> WheelPages { get; } = new List<String>();

		public String ActivateAction { get; private set; }

		public String ActivateActionParameter { get; private set; }

		/// <summary>
		/// Both flags default so that SaveContent writes their attributes only when they differ
		/// from these defaults.
		/// </summary>
		public Boolean IsCustomizable { get; private set; } = true;

		public Boolean IsPermanent { get; private set; } = false;

		public PluginLayout2Workspace()
			: base("workspace")
		{
		}

		public PluginLayout2Workspace(String name, String displayName)
			: base("workspace", name, displayName)
		{
		}

		/// <summary>
		/// A null page sequence keeps the current list, while an empty one clears it; the action,
		/// its parameter and both flags are always overwritten.
		/// </summary>
		public void Init(IEnumerable<String> touchPages, IEnumerable<String> encoderPages, IEnumerable<String> wheelPages, String activateAction, String activateActionParameter, Boolean isCustomizable, Boolean isPermanent)
		{
			if (touchPages != null)
			{
				this.TouchPages.Clear();
				this.TouchPages.AddRange(touchPages);
			}

			if (encoderPages != null)
			{
				this.EncoderPages.Clear();
				this.EncoderPages.AddRange(encoderPages);
			}

			if (wheelPages != null)
			{
				this.WheelPages.Clear();
				this.WheelPages.AddRange(wheelPages);
			}

			this.ActivateAction = activateAction;
			this.ActivateActionParameter = activateActionParameter;
			this.IsCustomizable = isCustomizable;
			this.IsPermanent = isPermanent;
		}

		/// <summary>
		/// Only the page lists and activation values are reset; the display name and both flags
		/// keep their values.
		/// </summary>
		public void Clear()
		{
			this.TouchPages.Clear();
			this.EncoderPages.Clear();
			this.WheelPages.Clear();

			this.ActivateAction = null;
			this.ActivateActionParameter = null;
		}

		/// <summary>
		/// Only the display name and the three page lists are copied; the activation action, its
		/// parameter and both flags keep this workspace's values.
		/// </summary>
		public void Update(PluginLayout2Workspace that)
		{
			this.DisplayName = that.DisplayName;

			this.TouchPages.Clear();
			this.TouchPages.AddRange(that.TouchPages);
			this.EncoderPages.Clear();
			this.EncoderPages.AddRange(that.EncoderPages);
			this.WheelPages.Clear();
			this.WheelPages.AddRange(that.WheelPages);
		}

		protected override void SaveContent(XmlWriter xmlWriter)
		{
			// Pages {"a","b"} become the attribute value "a,b"; each list attribute is written
			// even when its list is empty.
			xmlWriter.WriteAttributeString("touchPages", String.Join(",", this.TouchPages));
			xmlWriter.WriteAttributeString("encoderPages", String.Join(",", this.EncoderPages));
			xmlWriter.WriteAttributeString("wheelPages", String.Join(",", this.WheelPages));
			xmlWriter.WriteAttributeStringIfNotEmpty("activateAction", this.ActivateAction);
			xmlWriter.WriteAttributeStringIfNotEmpty("activateActionParameter", this.ActivateActionParameter);

			if (!this.IsCustomizable)
			{
				xmlWriter.WriteAttributeString("customizable", "false");
			}

			if (this.IsPermanent)
			{
				xmlWriter.WriteAttributeString("permanent", "true");
			}
		}
	}
}
