namespace Zalbevan
{
    /// <summary>
    /// The operating system layer, loaded from NativeApi.dll by NativeApiLoader.
    /// </summary>
    public interface INativeApi
    {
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
