/*
 * Page types for a layout. Each page holds a fixed number of command slots; the encoder variant
 * adds an adjustments list of the same size. Clear empties the lists and refills them.
 * AddMissingItems pads them with null entries up to the page size and reports whether it added
 * any. SaveContent writes each list inside the page's element. Touch pages get 15 slots and
 * encoder pages 6.
 */
namespace Zalbevan
{
    using System;
    using System.Linq;
    using System.Xml;

    public abstract class PluginLayout2Page
        : PluginLayout2Item
    {
        public Int32 ItemsCount { get; }

        public PluginLayout2PageItems Commands { get; }

        public PluginLayout2Page(String tagName, Int32 itemsCount)
          : base(tagName)
        {
            this.ItemsCount = itemsCount;
            this.Commands = new PluginLayout2PageItems("commands", itemsCount);
        }

        public PluginLayout2Page(String tagName, Int32 itemsCount, String name, String displayName)
            : base(tagName, name, displayName)
        {
            this.ItemsCount = itemsCount;
            this.Commands = new PluginLayout2PageItems("commands", itemsCount);
        }

        public virtual void Clear()
        {
            this.Commands.Clear();
            this.AddMissingItems(this.Commands);
        }

        /// <summary>
        /// Pads with null until Count reaches ItemsCount; a list already at or above that size is
        /// left alone. For example, a touch page with 4 commands gets 11 nulls and returns true.
        /// </summary>
        protected Boolean AddMissingItems(PluginLayout2PageItems pageItems)
        {
            var added = false;

            while (pageItems.Count < this.ItemsCount)
            {
                pageItems.Add(null);
                added = true;
            }

            return added;
        }

        public override Boolean AddMissingItems()
        {
            var result = this.AddMissingItems(this.Commands);
            return result;
        }

        /// <summary>
        /// The subclass override extends this so commands are written before adjustments.
        /// </summary>
        protected override void SaveContent(XmlWriter xmlWriter) => this.Commands.Save(xmlWriter);
    }

    public class PluginLayout2TouchPage
        : PluginLayout2Page
    {
        public PluginLayout2TouchPage(String name, String displayName)
            : base("touch_page", 15, name, displayName)
        { }
    }

    public class PluginLayout2EncoderPage
        : PluginLayout2Page
    {
        public PluginLayout2PageItems Adjustments { get; }

        public PluginLayout2EncoderPage(String name, String displayName)
            : base("encoder_page", 6, name, displayName)
        {
            this.Adjustments = new PluginLayout2PageItems("adjustments", 6);
        }

        /// <summary>
        /// Base Clear resets the commands first, then the adjustments are emptied and refilled the
        /// same way.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            this.Adjustments.Clear();
            this.AddMissingItems(this.Adjustments);
        }

        public override Boolean AddMissingItems()
        {
            // Both results are taken before they are combined, so the adjustments are padded even
            // when the commands were already padded.
            var added1 = base.AddMissingItems();
            var added2 = this.AddMissingItems(this.Adjustments);

            var added = added1 || added2;
            return added;
        }

        protected override void SaveContent(XmlWriter xmlWriter)
        {
            base.SaveContent(xmlWriter);
            this.Adjustments.Save(xmlWriter);
        }

        /// <summary>
        /// Both lists are handed the same page XML string.
        /// </summary>
        public void LoadContent(String xml)
        {
            this.Commands.Read(xml);
            this.Adjustments.Read(xml);
        }
    }
}
