/*
 * A list of one kind of layout item that knows its owning layout. Creating, adding and deleting
 * items call the layout's SaveLocal. Deleting also removes the name from every workspace and asks
 * the configuration to drop orphan links. Items are matched by name, ignoring case, through
 * IsSame, and Save writes every item under the list's tag.
 */
namespace Zalbevan
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Xml;

    public class PluginLayout2ItemList<T>
            : List<T>
                where T : PluginLayout2Item
    {
        private readonly PluginLayout2 _pluginLayout;
        private readonly String _tagName;

        #region Init

        public PluginLayout2ItemList(String tagName, PluginLayout2 pluginLayout)
        {
            this._tagName = tagName;
            this._pluginLayout = pluginLayout;
        }

        #endregion

        #region Items

        public T CreateItem()
        {
            // Uses a name from Helpers.NewGuid and a display name not yet used in this list.
            var result = this.CreateItem(Helpers.NewGuid(), this.GenerateDisplayName());
            return result;
        }

        /// <summary>
        /// T needs a public constructor taking the name and display name as two strings, since
        /// Activator looks one up by those arguments. The new item is padded before it is added.
        /// </summary>
        internal T CreateItem(String name, String displayName)
        {
            // Construct page instance
            var result = Activator.CreateInstance(typeof(T), new[] { name, displayName }) as T;

            // Startup them with default content
            result.AddMissingItems();

            var newItem = this.AddItem(result);
            return newItem;
        }

        public T AddItem(T item)
        {
            this.Add(item);
            this.SaveLocal();
            return item;
        }

        /// <summary>
        /// Returns true when no item with that name remains afterwards, so deleting a name that was
        /// never present also returns true.
        /// </summary>
        public Boolean DeleteItem(String name)
        {
            if (String.IsNullOrEmpty(name))
            {
                Tracer.Warning("Cannot delete item with empty name");
                return false;
            }

            this.RemoveAll(name);

            foreach (var workspace in this._pluginLayout.Workspaces)
            {
                // Every workspace drops the name from all three of its page lists, whatever kind
                // of item this list holds.
                workspace.TouchPages.RemoveAll(pageName => pageName.EqualsNoCase(name));
                workspace.EncoderPages.RemoveAll(pageName => pageName.EqualsNoCase(name));
                workspace.WheelPages.RemoveAll(pageName => pageName.EqualsNoCase(name));
            }

            this._pluginLayout.PluginConfiguration.RemoveOrphanLinks(name);

            this.SaveLocal();

            return !this.ItemExists(name);
        }

        /// <summary>
        /// newIndex counts positions after removal: moving A in [A, B, C] to 2 gives [B, C, A]. An
        /// unknown name does nothing, and an index past the shortened list makes Insert throw. This
        /// method does not call SaveLocal.
        /// </summary>
        public void MoveItem(String name, Int32 newIndex)
        {
            var itemToMove = this.GetItem(name);

            if (itemToMove != null)
            {
                this.RemoveAll(name);
                this.Insert(newIndex, itemToMove);
            }
        }

        /// <summary>
        /// Requires exactly one name per item, with every item's name present. Items are then
        /// sorted by where their name appears in itemNames, ignoring case: names ['c', 'a', 'b']
        /// give items C, A, B. This method does not call SaveLocal.
        /// </summary>
        public Boolean Reorder(String[] itemNames)
        {
            if (itemNames.Length != this.Count)
            {
                Tracer.Warning("Wrong number of items");
                return false;
            }

            if (this.Exists(w => !itemNames.ContainsNoCase(w.Name)))
            {
                Tracer.Warning("Missing item");
                return false;
            }

            var items = this
                        .OrderBy(w => itemNames.IndexOfNoCase(w.Name))
                        .ToList();

            this.Clear();
            this.AddRange(items);

            return true;
        }

        #endregion

        #region Find item

        public Boolean ItemExists(String name) => this.Exists(item => item.IsSame(name));

        public Int32 GetIndex(String name) => this.FindIndex(w => w.IsSame(name));

        public T GetItem(String name) => this.Find(item => item.IsSame(name));

        private void RemoveAll(String name) => this.RemoveAll(item => item.IsSame(name));

        protected String GenerateDisplayName()
        {
            // Substring(13) drops the 13-character 'PluginLayout2' prefix, so
            // PluginLayout2EncoderPage yields 'EncoderPage' before word splitting, and 'Encoder'
            // is then replaced by 'Dial'.
            var baseDisplayName = "New " + typeof(T).Name.Substring(13).SplitWords().Replace("Encoder", "Dial");
            var displayName = baseDisplayName;

            // Tries the base name, then appends 2, 3 and so on until no item has that display
            // name, ignoring case. With 'X' and 'X 2' taken, it returns 'X 3'.
            for (int index = 2; ; displayName = $"{baseDisplayName} {index}", index++)
            {
                if (!this.Exists(item => item.DisplayName.EqualsNoCase(displayName)))
                {
                    return displayName;
                }
            }
        }

        #endregion

        #region Save

        private void SaveLocal() => this._pluginLayout.SaveLocal();

        public void Save(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(this._tagName);

            foreach (var page in this)
            {
                page.Save(xmlWriter);
            }

            xmlWriter.WriteEndElement();
        }

        #endregion
    }
}
