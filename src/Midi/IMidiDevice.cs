namespace Zalbevan.Midi
{
    using System;

    /// <summary>
    /// One MIDI port pair, opened by device name; short messages and SysEx arrive in DataReceived.
    /// </summary>
    public interface IMidiDevice
    {
        event EventHandler<MidiDeviceEventArgs> DataReceived;

        Boolean Open(String deviceName);
        Boolean Send(Byte[] data);
        void Close();
    }
}
