namespace Zalbevan.Midi
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// The winmm MIDI calls.
    /// </summary>
    internal static class MidiNativeMethods
    {
        public const UInt32 MMSYSERR_NOERROR = 0;
        /// <summary>
        /// Unprepare returns this while the driver still holds a long message; MidiDevice.Send
        /// polls on it.
        /// </summary>
        public const UInt32 MIDIERR_STILLPLAYING = 65;
        /// <summary>
        /// This flag makes midiInOpen take the callback argument as a function pointer, here the
        /// MidiInProc delegate.
        /// </summary>
        public const UInt32 CALLBACK_FUNCTION = 0x00030000;
        /// <summary>
        /// MIM_DATA carries one short message packed into param1; MIM_LONGDATA carries a filled
        /// SysEx buffer whose header pointer is param1.
        /// </summary>
        public const UInt32 MIM_DATA = 0x3C3;
        public const UInt32 MIM_LONGDATA = 0x3C4;

        /// <summary>
        /// It is called on a driver thread, not on the thread that opened the port.
        /// </summary>
        public delegate void MidiInProc(IntPtr midiIn, UInt32 message, IntPtr instance, IntPtr param1, IntPtr param2);

        [StructLayout(LayoutKind.Sequential)]
        public struct MidiHdr
        {
            public IntPtr lpData;
            public UInt32 dwBufferLength;
            /// <summary>
            /// The driver sets this to the number of bytes written into lpData.
            /// </summary>
            public UInt32 dwBytesRecorded;
            public IntPtr dwUser;
            public UInt32 dwFlags;
            public IntPtr lpNext;
            public IntPtr reserved;
            public UInt32 dwOffset;
            // dwReserved[8], as fields: a null array would leave those bytes unset in the
            // unmanaged header.
            public IntPtr dwReserved0, dwReserved1, dwReserved2, dwReserved3, dwReserved4, dwReserved5, dwReserved6, dwReserved7;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct MidiInCaps
        {
            public UInt16 wMid;
            public UInt16 wPid;
            public UInt32 vDriverVersion;
            /// <summary>
            /// 32 characters, including the terminating null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String szPname;
            public UInt32 dwSupport;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct MidiOutCaps
        {
            public UInt16 wMid;
            public UInt16 wPid;
            public UInt32 vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String szPname;
            /// <summary>
            /// These extra fields make the output caps larger than the input caps, so each call
            /// needs its own SizeOf.
            /// </summary>
            public UInt16 wTechnology;
            public UInt16 wVoices;
            public UInt16 wNotes;
            public UInt16 wChannelMask;
            public UInt32 dwSupport;
        }

        /// <summary>
        /// The capacity counts characters, not bytes.
        /// </summary>
        [DllImport("winmm.dll", CharSet = CharSet.Unicode, EntryPoint = "midiInGetErrorTextW")]
        public static extern UInt32 midiInGetErrorText(UInt32 errorCode, StringBuilder text, Int32 capacity);

        [DllImport("winmm.dll", CharSet = CharSet.Unicode, EntryPoint = "midiOutGetErrorTextW")]
        public static extern UInt32 midiOutGetErrorText(UInt32 errorCode, StringBuilder text, Int32 capacity);

        [DllImport("winmm.dll")]
        public static extern UInt32 midiInGetNumDevs();

        [DllImport("winmm.dll", CharSet = CharSet.Unicode, EntryPoint = "midiInGetDevCapsW")]
        public static extern UInt32 midiInGetDevCaps(UIntPtr deviceId, out MidiInCaps caps, UInt32 size);

        /// <summary>
        /// With CALLBACK_FUNCTION the delegate is passed as a function pointer, so the caller must
        /// keep it alive until the port closes.
        /// </summary>
        [DllImport("winmm.dll")]
        public static extern UInt32 midiInOpen(out IntPtr midiIn, UInt32 deviceId, MidiInProc callback, IntPtr instance, UInt32 flags);

        [DllImport("winmm.dll")]
        public static extern UInt32 midiInPrepareHeader(IntPtr midiIn, IntPtr header, UInt32 size);

        [DllImport("winmm.dll")]
        public static extern UInt32 midiInUnprepareHeader(IntPtr midiIn, IntPtr header, UInt32 size);

        [DllImport("winmm.dll")]
        public static extern UInt32 midiInAddBuffer(IntPtr midiIn, IntPtr header, UInt32 size);

        [DllImport("winmm.dll")]
        public static extern UInt32 midiInStart(IntPtr midiIn);

        [DllImport("winmm.dll")]
        public static extern UInt32 midiInStop(IntPtr midiIn);

        [DllImport("winmm.dll")]
        public static extern UInt32 midiInReset(IntPtr midiIn);

        [DllImport("winmm.dll")]
        public static extern UInt32 midiInClose(IntPtr midiIn);

        [DllImport("winmm.dll")]
        public static extern UInt32 midiOutGetNumDevs();

        [DllImport("winmm.dll", CharSet = CharSet.Unicode, EntryPoint = "midiOutGetDevCapsW")]
        public static extern UInt32 midiOutGetDevCaps(UIntPtr deviceId, out MidiOutCaps caps, UInt32 size);

        [DllImport("winmm.dll")]
        public static extern UInt32 midiOutOpen(out IntPtr midiOut, UInt32 deviceId, IntPtr callback, IntPtr instance, UInt32 flags);

        [DllImport("winmm.dll")]
        public static extern UInt32 midiOutShortMsg(IntPtr midiOut, UInt32 message);

        [DllImport("winmm.dll")]
        public static extern UInt32 midiOutPrepareHeader(IntPtr midiOut, IntPtr header, UInt32 size);

        [DllImport("winmm.dll")]
        public static extern UInt32 midiOutUnprepareHeader(IntPtr midiOut, IntPtr header, UInt32 size);

        [DllImport("winmm.dll")]
        public static extern UInt32 midiOutLongMsg(IntPtr midiOut, IntPtr header, UInt32 size);

        [DllImport("winmm.dll")]
        public static extern UInt32 midiOutReset(IntPtr midiOut);

        [DllImport("winmm.dll")]
        public static extern UInt32 midiOutClose(IntPtr midiOut);
    }
}
