namespace Zalbevan
{
    /// <summary>
    /// The operating system layer, loaded from NativeApi.dll by NativeApiLoader.
    /// </summary>
    public interface INativeApi
    {
        /// <summary>
        /// Starts the process events; the host calls it once it has loaded the layer.
        /// </summary>
        void Start();
        void Stop();
        IZalbevanMidiDevices GetZalbevanMidiDevices();
        Midi.IMidiDevice GetMidiDevice();
        INativeMethods GetNativeMethods();
        INativeKeyboard GetNativeKeyboard();
        INativeUsbEvents GetNativeUsbEvents();
        INativeSystemEvents GetNativeSystemEvents();
        INativeGui GetNativeGui();
        INativeProcessEvents GetNativeProcessEvents();
        INativeBluetooth GetNativeBluetooth();
        INativeOverlay GetNativeOverlay();
        INativeSoundPlayer CreateNativeSoundPlayer();
        INativeService GetNativeService();
        INativeBlock GetNativeBlock();
    }
}
