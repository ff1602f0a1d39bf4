/*
 * Copies a byte array into unmanaged memory and builds a native MIDI header in a second unmanaged
 * block that points at that copy. IntPtr gives the header's address and Size gives the struct's
 * marshalled size, not the data length. Both blocks stay valid only until Dispose, which frees
 * each block once and zeroes its pointer, so calling Dispose again does nothing.
 */
namespace Zalbevan.Midi
{
    using System;
    using System.Runtime.InteropServices;

    internal sealed class MidiHeader : IDisposable
    {
        public UInt32 Size => (UInt32)this._size;

        public IntPtr IntPtr { get; private set; } = IntPtr.Zero;

        private IntPtr _data = IntPtr.Zero;

        private readonly Int32 _size;

        public MidiHeader(Byte[] data)
        {
            var midiHdr = new MidiNativeMethods.MidiHdr();

            // SysEx data is unmanaged, it cannot be moved by the GC
            this._data = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, this._data, data.Length);

            midiHdr.lpData = this._data;
            midiHdr.dwBufferLength = (UInt32)data.Length;
            // The recorded count equals the buffer length, so the header describes the whole array
            // as filled data.
            midiHdr.dwBytesRecorded = (UInt32)data.Length;

            this._size = Marshal.SizeOf(typeof(MidiNativeMethods.MidiHdr));
            this.IntPtr = Marshal.AllocHGlobal(this._size);
            // The block was just allocated and holds no earlier struct, so there is nothing old to
            // delete.
            Marshal.StructureToPtr(midiHdr, this.IntPtr, false);
        }

        public void Dispose()
        {
            if (this._data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this._data);
                this._data = IntPtr.Zero;
            }

            if (this.IntPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this.IntPtr);
                this.IntPtr = IntPtr.Zero;
            }
        }
    }
}
