/*
 * Base for dynamic pages; the constructor sets Value, and so Name, to the full name of the
 * concrete type. Init supplies the plugin and native API and must come before Load, the command
 * methods and the change notices, all of which use Plugin. The public Try... methods accept an
 * action only when its name equals CommandName, ignoring case, then hand the parameter to a
 * protected virtual hook. GetActions is the one hook every page must implement.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    public abstract class PluginDynamicPageBase : PluginActionParameter
    {
        private String _commandName;

        // 'PluginName' can change after the derived class constructor has been called, use lazy loading
        public String CommandName
        {
            get
            {
                // The name is built only while the cached value is empty; once built it is kept,
                // so a read before Init keeps a name with no plugin part. For example, Value
                // "Demo.MixerPage" and plugin "Demo" give
                // "DynamicPageCommand-Demo.MixerPage/Demo".
                if (String.IsNullOrEmpty(this._commandName))
                {
                    this._commandName = "DynamicPageCommand-" + this.Value + "/" + this.PluginName;
                }

                return this._commandName;
            }
        }

        public String Name { get => this.Value; }

        /// <summary>
        /// Null until Init supplies a plugin.
        /// </summary>
        public String PluginName => this.Plugin?.Name;

        public virtual Boolean IsVisible => true;

        protected Plugin Plugin { get; private set; }

        protected INativeApi NativeApi { get; private set; }

        /// <summary>
        /// The base receives an empty name, which is then replaced by the type's full name.
        /// </summary>
        protected PluginDynamicPageBase(String displayName, String groupName)
            : base("", displayName, groupName) => this.Value = this.GetType().FullName;

        internal void Init(Plugin plugin, INativeApi nativeApi)
        {
            this.Plugin = plugin;
            this.NativeApi = nativeApi;
        }

        /// <summary>
        /// Internal entry points that run the overridable load and unload hooks; both hooks succeed
        /// by default.
        /// </summary>
        internal Boolean Load() => this.OnLoad();

        protected virtual Boolean OnLoad() => true;

        internal Boolean Unload() => this.OnUnload();

        protected virtual Boolean OnUnload() => true;

        #region Command

        protected void OnCommandImageChanged(String actionParameter)
        {
            // Notifies the plugin by calling its OnActionImageChanged method by name, with this
            // page's command name and the parameter.
            this.Plugin.InvokeMethod("OnActionImageChanged", this.CommandName, actionParameter);
        }

        /// <summary>
        /// Passes the page Name to the plugin's OnDynamicPageActionsChanged method.
        /// </summary>
        protected void OnActionsChanged() => this.Plugin.InvokeMethod("OnDynamicPageActionsChanged", this.Name);

        /// <summary>
        /// A null from GetActions becomes an empty sequence.
        /// </summary>
        public IEnumerable<String> GetActionNames(DeviceControlActionType controlActionType)
            => this.GetActions(controlActionType) ?? Array.Empty<String>();

        protected abstract IEnumerable<String> GetActions(DeviceControlActionType controlActionType);

        /// <summary>
        /// Returns true once the name matches, whatever RunCommand does; the default RunCommand
        /// does nothing.
        /// </summary>
        public Boolean TryRunCommand(String actionName, String actionParameter)
        {
            if (!this.IsCommandSupported(actionName))
            {
                return false;
            }

            this.RunCommand(actionParameter);

            return true;
        }

        protected virtual void RunCommand(String actionParameter)
        {
        }

        /// <summary>
        /// Success depends only on the name match; the display name may still be null.
        /// </summary>
        public Boolean TryGetCommandDisplayName(String actionName, String actionParameter, PluginImageSize imageSize, out String displayName)
        {
            if (!this.IsCommandSupported(actionName))
            {
                displayName = null;

                return false;
            }

            displayName = this.GetCommandDisplayName(actionParameter, imageSize);

            return true;
        }

        protected virtual String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize)
            => null;

        /// <summary>
        /// As with the display name, a matching name returns true even for a null image.
        /// </summary>
        public Boolean TryGetCommandImage(String actionName, String actionParameter, PluginImageSize imageSize, out BitmapImage image)
        {
            if (!this.IsCommandSupported(actionName))
            {
                image = null;

                return false;
            }

            image = this.GetCommandImage(actionParameter, imageSize);

            return true;
        }

        protected virtual BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
            => null;

        /// <summary>
        /// Here the hook decides the result, and the default hook reports no library image.
        /// </summary>
        public Boolean TryGetCommandLibraryImage(String actionName, String actionParameter, out String imageFileName, out String imageLibraryName)
        {
            if (!this.IsCommandSupported(actionName))
            {
                imageFileName = null;
                imageLibraryName = null;

                return false;
            }

            return this.GetCommandLibraryImage(actionParameter, out imageFileName, out imageLibraryName);
        }

        protected virtual Boolean GetCommandLibraryImage(String actionParameter, out String imageFileName, out String imageLibraryName)
        {
            imageFileName = null;
            imageLibraryName = null;

            return false;
        }

        protected Boolean IsCommandSupported(String actionName) => actionName?.EqualsNoCase(this.CommandName) ?? false;

        /// <summary>
        /// Requires Plugin to be set, because it reads the plugin's name.
        /// </summary>
        protected String CreateCommandString(String actionParameter) => ActionString.ToString(this.Plugin.Name, this.CommandName, actionParameter);

        #endregion
    }
}
