/*
 * Dynamic page whose actions are adjustments rather than commands. Every public Try method first
 * checks that the action name equals this page's AdjustmentName, ignoring case, and only then
 * passes the parameter to a protected virtual hook. The hooks return nothing until a derived page
 * overrides them. The OnAdjustment...Changed helpers notify the plugin by calling one of its
 * methods by name, with the adjustment name and the parameter.
 */
namespace Zalbevan
{
    using System;
    using SkiaSharp;

    public abstract class PluginDynamicEncoderPage : PluginDynamicPageBase
    {
        private String _adjustmentName;

        /// <summary>
        /// Built on first read and then cached. Because PluginName comes from the plugin given to
        /// Init, a read before Init caches a name ending in "/". For Value "Demo.VolumePage" and
        /// plugin "Demo", the name is "DynamicPageAdjustment-Demo.VolumePage/Demo".
        /// </summary>
        public String AdjustmentName
        {
            get
            {
                if (String.IsNullOrEmpty(this._adjustmentName))
                {
                    this._adjustmentName = "DynamicPageAdjustment-" + this.Value + "/" + this.PluginName;
                }

                return this._adjustmentName;
            }
        }

        /// <summary>
        /// Clears IsCommand so the page counts as an adjustment.
        /// </summary>
        protected PluginDynamicEncoderPage(String displayName, String groupName)
            : base(displayName, groupName) => this.IsCommand = false;

        protected void OnAdjustmentImageChanged(String actionParameter)
        {
            this.Plugin.InvokeMethod("OnActionImageChanged", this.AdjustmentName, actionParameter);
        }

        protected void OnAdjustmentValueChanged(String actionParameter)
        {
            this.Plugin.InvokeMethod("OnAdjustmentValueChanged", this.AdjustmentName, actionParameter);
        }

        #region Adjustment(Value)

        /// <summary>
        /// Returns false without touching the page when the name does not match; a true result does
        /// not reflect what the hook did.
        /// </summary>
        public Boolean TryApplyAdjustment(String actionName, String actionParameter, Int32 diff)
        {
            if (!this.IsAdjustmentSupported(actionName))
            {
                return false;
            }

            this.ApplyAdjustment(actionParameter, diff);

            return true;
        }

        protected virtual void ApplyAdjustment(String actionParameter, Int32 diff)
        {
        }

        /// <summary>
        /// Reports success once the name matches, even if the hook returns a null display name.
        /// </summary>
        public Boolean TryGetAdjustmentDisplayName(String actionName, String actionParameter, PluginImageSize imageSize, out String displayName)
        {
            if (!this.IsAdjustmentSupported(actionName))
            {
                displayName = null;

                return false;
            }

            displayName = this.GetAdjustmentDisplayName(actionParameter, imageSize);

            return true;
        }

        protected virtual String GetAdjustmentDisplayName(String actionParameter, PluginImageSize imageSize)
            => null;

        /// <summary>
        /// As with the display name, a matching name returns true even when the image is null.
        /// </summary>
        public Boolean TryGetAdjustmentImage(String actionName, String actionParameter, PluginImageSize imageSize, out BitmapImage image)
        {
            if (!this.IsAdjustmentSupported(actionName))
            {
                image = null;

                return false;
            }

            image = this.GetAdjustmentImage(actionParameter, imageSize);

            return true;
        }

        protected virtual BitmapImage GetAdjustmentImage(String actionParameter, PluginImageSize imageSize)
            => null;

        /// <summary>
        /// Here the result comes from the hook, so the default hook reports no library image.
        /// </summary>
        public Boolean TryGetAdjustmentLibraryImage(String actionName, String actionParameter, out String imageFileName, out String imageLibraryName)
        {
            if (!this.IsAdjustmentSupported(actionName))
            {
                imageFileName = null;
                imageLibraryName = null;

                return false;
            }

            return this.GetAdjustmentLibraryImage(actionParameter, out imageFileName, out imageLibraryName);
        }

        protected virtual Boolean GetAdjustmentLibraryImage(String actionParameter, out String imageFileName, out String imageLibraryName)
        {
            imageFileName = null;
            imageLibraryName = null;

            return false;
        }

        /// <summary>
        /// The value and its text come from TryGetAdjustmentValue; on a name mismatch they are 0.0
        /// and null.
        /// </summary>
        public Boolean TryGetAdjustmentValueProxy(String actionName, String actionParameter, out Double adjustmentValue, out String adjustmentValueString)
        {
            if (!this.IsAdjustmentSupported(actionName))
            {
                adjustmentValue = 0.0;
                adjustmentValueString = null;

                return false;
            }

            return this.TryGetAdjustmentValue(actionParameter, out adjustmentValue, out adjustmentValueString);
        }

        protected virtual Boolean TryGetAdjustmentValue(String actionParameter, out Double adjustmentValue, out String adjustmentValueString)
        {
            adjustmentValue = 0.0;
            adjustmentValueString = null;

            return false;
        }

        /// <summary>
        /// A null action name never matches.
        /// </summary>
        protected Boolean IsAdjustmentSupported(String actionName)
            => actionName?.EqualsNoCase(this.AdjustmentName) ?? false;

        /// <summary>
        /// Builds the action string for one parameter from the plugin name and AdjustmentName, so
        /// Plugin must be set.
        /// </summary>
        protected String CreateAdjustmentString(String actionParameter) => ActionString.ToString(this.Plugin.Name, this.AdjustmentName, actionParameter);

        #endregion
    }
}
