namespace Zalbevan.Midi
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The winmm input and output ports of one device name. Short messages go as one packed
    /// value, SysEx through a prepared header.
    /// </summary>
    public class MidiDevice : IMidiDevice
    {
        /// <summary>
        /// This is the size of the single SysEx input buffer; a longer SysEx message fills it
        /// before the message ends.
        /// </summary>
        private const Int32 SysExBufferSize = 1024;

        // Held in a field so the delegate the driver calls is not collected while open.
        private readonly MidiNativeMethods.MidiInProc _midiInProc;
        private IntPtr _midiIn = IntPtr.Zero;
        private IntPtr _midiOut = IntPtr.Zero;
        private MidiHeader _inputHeader;
        /// <summary>
        /// Volatile because the driver callback thread reads it while Close writes it on the
        /// caller's thread.
        /// </summary>
        private volatile Boolean _isClosing;

        public event EventHandler<MidiDeviceEventArgs> DataReceived;

        public MidiDevice() => this._midiInProc = this.OnMidiIn;

        public Boolean Open(String deviceName)
        {
            // Open closes whatever is open first, so a second call reopens. A failure leaves
            // nothing open.
            this.Close();
            // Both ports must exist under exactly the same name; the ids are looked up again on
            // every open.
            if (!TryGetInputId(deviceName, out var inputId) || !TryGetOutputId(deviceName, out var outputId))
            {
                Tracer.Error($"MIDI device '{deviceName}' not found");
                return false;
            }

            // This is cleared before midiInOpen, since callbacks may start as soon as the port
            // opens.
            this._isClosing = false;
            // && stops at the first failing call; whatever was opened so far is closed below.
            var isOpen = MidiError.CheckResult("midiInOpen", MidiNativeMethods.midiInOpen(out this._midiIn, inputId, this._midiInProc, IntPtr.Zero, MidiNativeMethods.CALLBACK_FUNCTION))
                && MidiError.CheckResult("midiOutOpen", MidiNativeMethods.midiOutOpen(out this._midiOut, outputId, IntPtr.Zero, IntPtr.Zero, 0));
            if (isOpen)
            {
                // SysEx input lands in this buffer; it goes back to the driver after each message.
                this._inputHeader = new MidiHeader(new Byte[SysExBufferSize]);
                // The order is prepare, add, then start, so a buffer is queued before input
                // begins.
                isOpen = MidiError.CheckResult("midiInPrepareHeader", MidiNativeMethods.midiInPrepareHeader(this._midiIn, this._inputHeader.IntPtr, this._inputHeader.Size))
                    && MidiError.CheckResult("midiInAddBuffer", MidiNativeMethods.midiInAddBuffer(this._midiIn, this._inputHeader.IntPtr, this._inputHeader.Size))
                    && MidiError.CheckResult("midiInStart", MidiNativeMethods.midiInStart(this._midiIn));
            }
            if (!isOpen)
            {
                this.Close();
            }
            return isOpen;
        }

        public Boolean Send(Byte[] data)
        {
            if ((this._midiOut == IntPtr.Zero) || (data == null) || (data.Length == 0))
            {
                Tracer.Error("MIDI device is not open or there is nothing to send");
                return false;
            }

            // Up to three bytes that do not start with 0xF0 go as one short message. Everything
            // else, including a short SysEx block, goes as a long message.
            if ((data.Length <= 3) && (data[0] != 0xF0))
            {
                var message = 0u;
                for (var i = 0; i < data.Length; i++)
                {
                    // Bytes 0x90, 0x3C, 0x7F pack low byte first into 0x007F3C90.
                    message |= (UInt32)data[i] << (8 * i);
                }
                return MidiError.CheckResult("midiOutShortMsg", MidiNativeMethods.midiOutShortMsg(this._midiOut, message));
            }

            using (var header = new MidiHeader(data))
            {
                if (!MidiError.CheckResult("midiOutPrepareHeader", MidiNativeMethods.midiOutPrepareHeader(this._midiOut, header.IntPtr, header.Size)))
                {
                    return false;
                }
                var isSent = MidiError.CheckResult("midiOutLongMsg", MidiNativeMethods.midiOutLongMsg(this._midiOut, header.IntPtr, header.Size));
                // The driver sends on its own; the header may be freed only once it is done.
                UInt32 result;
                while ((result = MidiNativeMethods.midiOutUnprepareHeader(this._midiOut, header.IntPtr, header.Size)) == MidiNativeMethods.MIDIERR_STILLPLAYING)
                {
                    Thread.Sleep(1);
                }
                // A failed send is still unprepared; the result is false if either step failed.
                return MidiError.CheckResult("midiOutUnprepareHeader", result) && isSent;
            }
        }

        /// <summary>
        /// A second Close does nothing, since the handles and the header are already cleared.
        /// </summary>
        public void Close()
        {
            // This is set first, so a SysEx callback raised by the reset below does not queue its
            // buffer again.
            this._isClosing = true;
            if (this._midiIn != IntPtr.Zero)
            {
                // The port cannot close while a buffer is still queued, hence stop, reset and
                // unprepare come before close.
                MidiError.CheckResult("midiInStop", MidiNativeMethods.midiInStop(this._midiIn));
                // Reset hands the SysEx buffer back, so it can be unprepared.
                MidiError.CheckResult("midiInReset", MidiNativeMethods.midiInReset(this._midiIn));
                if (this._inputHeader != null)
                {
                    MidiError.CheckResult("midiInUnprepareHeader", MidiNativeMethods.midiInUnprepareHeader(this._midiIn, this._inputHeader.IntPtr, this._inputHeader.Size));
                }
                MidiError.CheckResult("midiInClose", MidiNativeMethods.midiInClose(this._midiIn));
                this._midiIn = IntPtr.Zero;
            }
            this._inputHeader?.Dispose();
            this._inputHeader = null;

            if (this._midiOut != IntPtr.Zero)
            {
                // Reset ends any long message still being sent before the port closes.
                MidiError.CheckResult("midiOutReset", MidiNativeMethods.midiOutReset(this._midiOut));
                MidiError.CheckResult("midiOutClose", MidiNativeMethods.midiOutClose(this._midiOut));
                this._midiOut = IntPtr.Zero;
            }
        }

        private void OnMidiIn(IntPtr midiIn, UInt32 message, IntPtr instance, IntPtr param1, IntPtr param2)
        {
            try
            {
                if (message == MidiNativeMethods.MIM_DATA)
                {
                    // The status byte comes first in the packed value, then up to two data bytes.
                    var packed = (UInt32)param1.ToInt64();
                    // The packed value holds no byte count, so the length comes from the status
                    // byte.
                    var data = new Byte[GetShortMessageLength((Byte)packed)];
                    for (var i = 0; i < data.Length; i++)
                    {
                        data[i] = (Byte)(packed >> (8 * i));
                    }
                    this.RaiseDataReceived(data);
                }
                else if (message == MidiNativeMethods.MIM_LONGDATA)
                {
                    var header = Marshal.PtrToStructure<MidiNativeMethods.MidiHdr>(param1);
                    // A buffer handed back with no bytes, as on reset, raises no event.
                    if (header.dwBytesRecorded > 0)
                    {
                        var data = new Byte[header.dwBytesRecorded];
                        Marshal.Copy(header.lpData, data, 0, data.Length);
                        this.RaiseDataReceived(data);
                    }
                    // The driver callback may not call the MIDI input functions, so the buffer goes
                    // back from another thread; while closing, Reset returns it for good.
                    if (!this._isClosing)
                    {
                        // param1 is the header prepared in Open, so that same header is queued
                        // again.
                        var size = (UInt32)Marshal.SizeOf(typeof(MidiNativeMethods.MidiHdr));
                        Task.Run(() => MidiError.CheckResult("midiInAddBuffer", MidiNativeMethods.midiInAddBuffer(midiIn, param1, size)));
                    }
                }
            }
            catch (Exception ex)
            {
                // No exception may leave the driver callback, so it is only traced.
                Tracer.Error(ex, "Cannot handle MIDI input");
            }
        }

        private void RaiseDataReceived(Byte[] data)
        {
            var handler = this.DataReceived;
            if (handler != null)
            {
                // The event is raised through Helpers.BeginInvoke, not directly from the driver
                // callback.
                Helpers.BeginInvoke(handler, this, new MidiDeviceEventArgs(data));
            }
        }

        /// <summary>
        /// This gives the byte count of a short message from its status. For example, 0x93 gives 3,
        /// 0xC5 gives 2, 0xF2 gives 3, and 0xF8 gives 1.
        /// </summary>
        private static Int32 GetShortMessageLength(Byte status)
        {
            switch (status & 0xF0)
            {
                case 0xC0: // Program change
                case 0xD0: // Channel pressure
                    return 2;
                case 0xF0:
                    return (status == 0xF1) || (status == 0xF3) ? 2 : status == 0xF2 ? 3 : 1;
                default:
                    return 3;
            }
        }

        private static Boolean TryGetInputId(String deviceName, out UInt32 deviceId)
        {
            var size = (UInt32)Marshal.SizeOf(typeof(MidiNativeMethods.MidiInCaps));
            // The ids are indexes from 0 to count minus one, and the first exact name match wins.
            // szPname holds at most 31 characters, so a longer name never matches.
            for (deviceId = 0; deviceId < MidiNativeMethods.midiInGetNumDevs(); deviceId++)
            {
                if ((MidiNativeMethods.midiInGetDevCaps((UIntPtr)deviceId, out var caps, size) == MidiNativeMethods.MMSYSERR_NOERROR) && (caps.szPname == deviceName))
                {
                    return true;
                }
            }
            return false;
        }

        private static Boolean TryGetOutputId(String deviceName, out UInt32 deviceId)
        {
            var size = (UInt32)Marshal.SizeOf(typeof(MidiNativeMethods.MidiOutCaps));
            // The output search is separate because a device's output id may differ from its input
            // id.
            for (deviceId = 0; deviceId < MidiNativeMethods.midiOutGetNumDevs(); deviceId++)
            {
                if ((MidiNativeMethods.midiOutGetDevCaps((UIntPtr)deviceId, out var caps, size) == MidiNativeMethods.MMSYSERR_NOERROR) && (caps.szPname == deviceName))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
