/*
 * Base types for the older command folder pages, marked obsolete in favor of dynamic folders.
 * PluginCommandFolder adds a button image and extra action names on top of the dynamic page base;
 * each comes from a virtual hook that returns nothing unless overridden.
 * PluginDynamicCommandFolder<T> creates a dynamic command of type T through the plugin on load and
 * lists one action string per parameter of that command.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    [Obsolete(message: "'Command folder' feature is deprecated, move to 'Dynamic folder' AKA 'Control center'")]
    public abstract class PluginCommandFolder : PluginDynamicPageBase
    {
        public Boolean SingleMode { get; protected set; } = true;

        public String ButtonImageFileName { get; protected set; } = null;

        public String ButtonImageLibraryName { get; protected set; } = null;

        protected PluginCommandFolder(String displayName, String groupName)
            : base(displayName, groupName)
        {
        }

        #region Command folder

        /// <summary>
        /// True only when the GetButtonImage override returns an image.
        /// </summary>
        public Boolean TryGetButtonImage(PluginImageSize imageSize, out BitmapImage image)
        {
            image = this.GetButtonImage(imageSize);

            return image != null;
        }

        protected virtual BitmapImage GetButtonImage(PluginImageSize imageSize)
            => null;

        /// <summary>
        /// Success depends only on a non-empty file name; the library name may still be null.
        /// </summary>
        public Boolean TryGetButtonLibraryImage(out String imageFileName, out String imageLibraryName)
        {
            imageFileName = this.ButtonImageFileName;
            imageLibraryName = this.ButtonImageLibraryName;

            return !String.IsNullOrEmpty(imageFileName);
        }

        /// <summary>
        /// A null result from the hook becomes an empty sequence, so callers need no null check.
        /// </summary>
        public IEnumerable<String> GetAdditionalActionNames(DeviceControlActionType controlActionType)
        {
            var result = this.GetAdditionalActions(controlActionType) ?? Array.Empty<String>();

            return result;
        }

        protected virtual IEnumerable<String> GetAdditionalActions(DeviceControlActionType controlActionType)
            => null;

        #endregion
    }

    public abstract class PluginDynamicCommandFolder<T> : PluginCommandFolder where T : PluginDynamicCommand
    {
        /// <summary>
        /// Set in OnLoad. OnUnload and GetActions use it without a null check, so they rely on a
        /// successful load first.
        /// </summary>
        private PluginDynamicCommand _pluginDynamicCommand;

        public PluginDynamicCommandFolder(String displayName, String groupName)
            : base(displayName, groupName)
        {
        }

        protected override Boolean OnLoad()
        {
            // The cast yields null when the created object is not a PluginDynamicCommand, and
            // loading then fails.
            this._pluginDynamicCommand = this.Plugin.CreateDynamicAction(typeof(T)) as PluginDynamicCommand;

            return this._pluginDynamicCommand != null && this._pluginDynamicCommand.Load();
        }

        protected override Boolean OnUnload()
            => this._pluginDynamicCommand.Unload();

        protected override IEnumerable<String> GetActions(DeviceControlActionType controlActionType)
        {
            // When the command reports no parameters, the folder shows no actions.
            if (!this._pluginDynamicCommand.TryGetParameters(out var parameters))
            {
                return Array.Empty<String>();
            }

            var actions = new List<String>(parameters.Length);
            foreach (var parameter in parameters)
            {
                // Each action string joins the plugin name, the command name and the parameter
                // value.
                var action = ActionString.ToString(this.Plugin.Name, this._pluginDynamicCommand.Name, parameter.Value);
                actions.Add(action);
            }

            return actions.ToArray();
        }
    }
}
