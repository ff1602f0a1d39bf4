/*
 * Gathers native platform services behind one object. The GUI, process-event source and overlay
 * are held for the object's lifetime and returned on every call, while most other getters build a
 * new instance each time, and the keyboard and block getters return shared instances. Start and
 * Stop only start and stop process events, and disposing stops them once.
 */
namespace Zalbevan
{
    using System;
    using Zalbevan.Midi;
    public class NativeApi : INativeApi, IDisposable
    {
        private readonly INativeGui _nativeGui;
        private readonly NativeProcessEvents _nativeProcessEvents;
        private readonly NativeOverlay _zalbevanOverlay;
        private Boolean _isDisposed;
        internal static NativeApiHelpers Helpers { get; private set; }
        public NativeApi(INativeGui nativeGui)
        {
            this._nativeGui = nativeGui;
            this._nativeProcessEvents = new NativeProcessEvents();
            this._zalbevanOverlay = new NativeOverlay();
            // Helpers is static, so each new NativeApi replaces the helpers seen by all code that
            // reads this property.
            Helpers = new NativeApiHelpers(nativeGui);
            // Writes each listed system metric to the trace once per construction, with the name
            // left-aligned to 20 characters.
            foreach (var item in Enum.GetValues(typeof(Win32NativeMethods.SystemMetrics)))
            {
                Tracer.Trace($"{item,-20} = {Win32NativeMethods.GetSystemMetrics((Int32)item)}");
            }
        }
        public void Start()
        {
            this._nativeProcessEvents.Start();
        }
        public void Stop()
        {
            this._nativeProcessEvents.Stop();
        }
        public IZalbevanMidiDevices GetZalbevanMidiDevices() => new ZalbevanMidiDevices();
        public IMidiDevice GetMidiDevice() => new MidiDevice();
        public INativeMethods GetNativeMethods() => new NativeMethods();
        public INativeKeyboard GetNativeKeyboard() => NewInputSender.NativeKeyboard.GetInstance();
        public INativeUsbEvents GetNativeUsbEvents() => new NativeUsbEvents();
        public INativeSystemEvents GetNativeSystemEvents() => new NativeSystemEvents();
        public INativeGui GetNativeGui() => this._nativeGui;
        public INativeProcessEvents GetNativeProcessEvents() => this._nativeProcessEvents;
        public INativeBluetooth GetNativeBluetooth() => new NativeBluetooth();
        public INativeOverlay GetNativeOverlay() => this._zalbevanOverlay;
        public INativeSoundPlayer CreateNativeSoundPlayer() => new SoundPlayer();
        public INativeService GetNativeService() => new NativeService();
        public INativeBlock GetNativeBlock() => NativeBlock.Instance;
        protected virtual void Dispose(Boolean disposing)
        {
            // This guard makes a second Dispose call do nothing, so process events are stopped
            // only once.
            if (!this._isDisposed)
            {
                if (disposing)
                {
                    this.Stop();
                }
                this._isDisposed = true;
            }
        }
        public void Dispose() => this.Dispose(disposing: true);
    }
}
