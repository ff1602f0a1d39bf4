namespace Zalbevan
{
    /// <summary>
    /// Base for adjustments whose behaviour comes from plugin overrides (see PluginDynamicAction).
    /// With hasReset its reset command reaches RunCommand of this object.
    /// </summary>
    public abstract class PluginDynamicAdjustment : PluginDynamicAction
    {
        /// <summary>
        /// For an adjustment with parameters, added with AddParameter.
        /// </summary>
        protected PluginDynamicAdjustment(bool hasReset, DeviceType supportedDevices = DeviceType.All)
           : base(false, hasReset, supportedDevices)
        { }
        /// <summary>
        /// For an adjustment without parameters.
        /// </summary>
        protected PluginDynamicAdjustment(string displayName, string description, string groupName, bool hasReset, DeviceType supportedDevices = DeviceType.All)
           : base(false, hasReset, displayName, description, groupName, supportedDevices)
        { }
        //
        public bool TryApplyAdjustment(string actionParameter, int diff) => this.IsEnabled && this.TryCallSafe(() => this.ApplyAdjustment(actionParameter, diff), nameof(this.ApplyAdjustment));
        protected virtual void ApplyAdjustment(string actionParameter, int diff)
        { }
        //
        public bool TryProcessEncoderEvent(string actionParameter, DeviceEncoderEvent encoderEvent) => this.IsEnabled && this.TryCallSafe(() => this.ProcessEncoderEvent(actionParameter, encoderEvent), nameof(this.ProcessEncoderEvent));
        protected virtual bool ProcessEncoderEvent(string actionParameter, DeviceEncoderEvent encoderEvent) => false;
        //
        /// <summary>
        /// Null when the override fails; the caller still counts the adjustment as found.
        /// </summary>
        public string TryGetAdjustmentDisplayName(string actionParameter, PluginImageSize imageSize) => this.TryCallSafe(() => this.GetAdjustmentDisplayName(actionParameter, imageSize), nameof(this.GetAdjustmentDisplayName));
        protected virtual string GetAdjustmentDisplayName(string actionParameter, PluginImageSize imageSize) => this.GetCommandDisplayName(actionParameter, imageSize);
        //
        public bool TryGetAdjustmentLibraryImage(string actionParameter, out string imageFileName, out string imageLibraryName)
        {
            var libraryImage = this.TryCallSafe(() => this.GetAdjustmentLibraryImage(actionParameter), nameof(this.GetAdjustmentLibraryImage), out var result) && result != null;
            imageFileName = libraryImage ? result.ImageName : null;
            imageLibraryName = libraryImage ? result.LibraryName : null;
            return libraryImage;
        }
        public bool TryGetAdjustmentLibraryImage(string actionParameter, out LibraryImage image)
        {
            image = this.TryGetAdjustmentLibraryImage(actionParameter, out var imageFileName, out var imageLibraryName) ? new LibraryImage(imageFileName, imageLibraryName) : null;
            return image != null;
        }
        protected virtual LibraryImage GetAdjustmentLibraryImage(string actionParameter) => null;
        //
        public bool TryGetAdjustmentImage(string actionParameter, PluginImageSize imageSize, out BitmapImage image)
        {
            this.TryCallSafe(() => this.GetAdjustmentImage(actionParameter, imageSize), nameof(this.GetAdjustmentImage), out image);
            return image != null;
        }
        protected virtual BitmapImage GetAdjustmentImage(string actionParameter, PluginImageSize imageSize) => null;
        //
        /// <summary>
        /// A null value counts as none, so the host shows no value.
        /// </summary>
        public bool TryGetAdjustmentValue(string actionParameter, out string adjustmentValue)
        {
            this.TryCallSafe(() => this.GetAdjustmentValue(actionParameter), nameof(this.GetAdjustmentValue), out adjustmentValue);
            return adjustmentValue != null;
        }
        protected virtual string GetAdjustmentValue(string actionParameter) => null;
    }
}
