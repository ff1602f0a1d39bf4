namespace Zalbevan
{
    /// <summary>
    /// What the native classes share from the NativeApi that created them.
    /// </summary>
    internal class NativeApiHelpers
    {
        public NativeApiHelpers(INativeGui nativeGui) => this.NativeGui = nativeGui;

        public INativeGui NativeGui { get; }
    }
}
