/*
 * Builds a dynamic folder around at most one dynamic command and one dynamic adjustment, whose
 * types are given to the constructor and instantiated through the plugin in Load. Each folder
 * query is then answered by delegating to those two instances: button presses list the command's
 * parameters, encoder rotation and encoder presses list the adjustment's parameters, and image
 * lookups ask the command first and then the adjustment. Load must run before any query. Until
 * then, or when a type is null, the matching lists come back empty and the lookups return null.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    [System.Diagnostics.DebuggerDisplay("PluginDynamicActionFolder '{Name}' '{DisplayName}' '{GroupName}'")]
    public abstract class PluginDynamicActionFolder : PluginDynamicFolder
    {
        /// <summary>
        /// Either type may be null, in which case no instance is created and every query that
        /// depends on it falls back to an empty list or null.
        /// </summary>
        private readonly Type _pluginDynamicCommandType;
        private PluginDynamicCommand _pluginDynamicCommand;
        private readonly Type _pluginDynamicAdjustmentType;
        private PluginDynamicAdjustment _pluginDynamicAdjustment;

        public PluginDynamicActionFolder(Type pluginDynamicCommandType, Type pluginDynamicAdjustmentType)
        {
            this._pluginDynamicCommandType = pluginDynamicCommandType;
            this._pluginDynamicAdjustmentType = pluginDynamicAdjustmentType;
        }

        public override Boolean Load()
        {
            // The as casts leave a field null when the created action is not of the expected
            // class. A missing action counts as a successful load through the ?? true. Because of
            // the && short-circuit, the adjustment's Load is not called when the command's Load
            // returns false.
            this._pluginDynamicCommand = (null == this._pluginDynamicCommandType) ? null : this.Plugin.CreateDynamicAction(this._pluginDynamicCommandType) as PluginDynamicCommand;
            this._pluginDynamicAdjustment = (null == this._pluginDynamicAdjustmentType) ? null : this.Plugin.CreateDynamicAction(this._pluginDynamicAdjustmentType) as PluginDynamicAdjustment;
            return (this._pluginDynamicCommand?.Load() ?? true)
                && (this._pluginDynamicAdjustment?.Load() ?? true);
        }

        /// <summary>
        /// The same short-circuit applies here, so the adjustment is not unloaded if the command's
        /// Unload returns false.
        /// </summary>
        public override Boolean Unload()
            => (this._pluginDynamicCommand?.Unload() ?? true)
            && (this._pluginDynamicAdjustment?.Unload() ?? true);

        public override IEnumerable<String> GetButtonPressActionNames(DeviceType deviceType)
        {
            var result = new List<String>();
            if (this._pluginDynamicCommand != null)
            {
                // If TryGetParameters fails, the list stays empty and is not null.
                if (this._pluginDynamicCommand.TryGetParameters(out var parameters))
                {
                    foreach (var parameter in parameters)
                    {
                        var name = ActionString.ToString(this.Plugin.Name, this._pluginDynamicCommand.Name, parameter.Value);
                        result.Add(name);
                    }
                }
            }
            return result;
        }

        public override IEnumerable<String> GetEncoderRotateActionNames(DeviceType deviceType)
        {
            var result = new List<String>();
            if (this._pluginDynamicAdjustment != null)
            {
                if (this._pluginDynamicAdjustment.TryGetParameters(out var parameters))
                {
                    foreach (var parameter in parameters)
                    {
                        var name = ActionString.ToString(this.Plugin.Name, this._pluginDynamicAdjustment.Name, parameter.Value);
                        result.Add(name);
                    }
                }
            }
            return result;
        }

        public override IEnumerable<String> GetEncoderPressActionNames(DeviceType deviceType)
        {
            var result = new List<String>();
            // Encoder press names use the adjustment's own name, not a reset command name. They
            // are listed only when the adjustment reports HasReset, so an adjustment without reset
            // gives an empty list.
            if (this._pluginDynamicAdjustment != null && this._pluginDynamicAdjustment.HasReset)
            {
                if (this._pluginDynamicAdjustment.TryGetParameters(out var parameters))
                {
                    foreach (var parameter in parameters)
                    {
                        var name = ActionString.ToString(this.Plugin.Name, this._pluginDynamicAdjustment.Name, parameter.Value);
                        result.Add(name);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when there is no command or when GetParameter yields null for this
        /// parameter.
        /// </summary>
        public override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize)
            => this._pluginDynamicCommand?.GetParameter(actionParameter)?.DisplayName;

        public override LibraryImage GetCommandLibraryImage(String actionParameter)
        {
            LibraryImage image = null;
            // The command is asked first. The adjustment is queried only if the command is absent
            // or reports failure, and its out value then replaces image. If neither succeeds, the
            // result is null.
            return this._pluginDynamicCommand?.TryGetCommandLibraryImage(actionParameter, out image) == true || this._pluginDynamicAdjustment?.TryGetCommandLibraryImage(actionParameter, out image) == true
                ? image
                : null;
        }

        public override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            BitmapImage image = null;
            return this._pluginDynamicCommand?.TryGetCommandImage(actionParameter, imageSize, out image) == true || this._pluginDynamicAdjustment?.TryGetCommandImage(actionParameter, imageSize, out image) == true
                ? image
                : null;
        }

        public override String GetAdjustmentDisplayName(String actionParameter, PluginImageSize imageSize)
            => this._pluginDynamicAdjustment?.GetParameter(actionParameter)?.DisplayName;

        public override LibraryImage GetAdjustmentLibraryImage(String actionParameter)
        {
            LibraryImage image = null;
            // Only the adjustment is consulted here; the command's images are not used for
            // adjustment lookups.
            return this._pluginDynamicAdjustment?.TryGetAdjustmentLibraryImage(actionParameter, out image) == true ? image : null;
        }

        public override BitmapImage GetAdjustmentImage(String actionParameter, PluginImageSize imageSize)
        {
            BitmapImage image = null;
            return this._pluginDynamicAdjustment?.TryGetAdjustmentImage(actionParameter, imageSize, out image) == true ? image : null;
        }
    }
}
