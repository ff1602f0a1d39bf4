// Part of the stand-in for Windows.Storage.Streams (Windows.winmd): the bytes behind an IBuffer.
namespace Windows.Storage.Streams
{
    using System;

    internal sealed class Buffer : IBuffer
    {
        public Buffer(Byte[] data) => this.Data = data;

        public Byte[] Data { get; }

        public UInt32 Length => (UInt32)this.Data.Length;

        public UInt32 Capacity => (UInt32)this.Data.Length;
    }
}
