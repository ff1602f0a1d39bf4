// Stand-in for the UWP type Windows.Storage.Streams.DataReader (Windows.winmd), which is not served for net48 here. Only what NativeBluetoothDevice calls.
namespace Windows.Storage.Streams
{
    using System;

    public sealed class DataReader : IDisposable
    {
        private readonly Byte[] _data;
        private Int32 _position;

        private DataReader(Byte[] data) => this._data = data;

        public static DataReader FromBuffer(IBuffer buffer) => new DataReader(((Buffer)buffer).Data);

        /// <summary>
        /// Fills the array from the current position on; reading past the end throws, as it does
        /// on Windows.
        /// </summary>
        public void ReadBytes(Byte[] value)
        {
            Array.Copy(this._data, this._position, value, 0, value.Length);
            this._position += value.Length;
        }

        public void Dispose()
        {
        }
    }
}
