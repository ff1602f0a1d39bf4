// Stand-in for the UWP type Windows.Storage.Streams.DataWriter (Windows.winmd), which is not served for net48 here. Only what NativeBluetoothDevice calls.
namespace Windows.Storage.Streams
{
    using System;
    using System.IO;

    public sealed class DataWriter : IDisposable
    {
        private MemoryStream _stream = new MemoryStream();

        public void WriteBytes(Byte[] value) => this._stream.Write(value, 0, value.Length);

        /// <summary>
        /// Hands over what was written and starts an empty buffer.
        /// </summary>
        public IBuffer DetachBuffer()
        {
            var buffer = new Buffer(this._stream.ToArray());
            this._stream = new MemoryStream();
            return buffer;
        }

        public void Dispose() => this._stream.Dispose();
    }
}
