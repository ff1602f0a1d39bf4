/*
 * Event arguments that hold a MIDI byte array, storing the reference passed to the constructor
 * without copying it.
 */
namespace Zalbevan.Midi
{
    using System;

    public class MidiDeviceEventArgs : EventArgs
    {
        public MidiDeviceEventArgs(Byte[] data)
        {
            this.Data = data;
        }

        public Byte[] Data { get; }
    }
}
