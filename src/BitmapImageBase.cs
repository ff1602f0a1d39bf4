namespace Zalbevan
{
    using System;
    using System.IO;

    [Serializable]
    public abstract class BitmapImageBase : IDisposable
    {
        private Byte[] _bytes;
        private Boolean _isDisposed;

        public Boolean IsVectorImage { get; }

        /// <summary>
        /// Stays -1 until SetSize is called.
        /// </summary>
        public Int32 Width { get; private set; } = -1;

        public Int32 Height { get; private set; } = -1;

        public BitmapImageBase(Byte[] bytes)
        {
            // A first byte of '<' marks vector data; null or empty input is never vector.
            this.IsVectorImage = !(bytes.IsNullOrEmpty()) && (bytes[0] == '<');
            this.UpdateBytes(bytes);
        }

        /// <summary>
        /// Returns the internal array, not a copy, and null after Dispose.
        /// </summary>
        public Byte[] ToArray() => _bytes;

        public String ToBase64String() => _bytes?.ToBase64String();

        public Stream ToStream() => _bytes != null ? new MemoryStream(_bytes) : null;

        /// <summary>
        /// Returns false without writing when there are no bytes.
        /// </summary>
        public Boolean SaveToFile(String filePath) => _bytes != null && IoHelpers.WriteBinaryFile(filePath, _bytes);

        private void UpdateBytes(Byte[] bytes)
        {
            this.SetBytes(bytes);
        }

        /// <summary>
        /// The base constructor calls this, so an override runs before the derived constructor
        /// body.
        /// </summary>
        internal virtual void SetBytes(Byte[] bytes)
        {
            _bytes = bytes;
        }

        internal void SetSize(Int32 width, Int32 height)
        {
            this.Width = width;
            this.Height = height;
        }

        #region Dispose implementation

#pragma warning disable CA1032
        protected virtual void Dispose(Boolean disposing)
#pragma warning restore CA1032
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Later ToArray, ToStream and SaveToFile calls see no data.
                    _bytes = null;
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
#pragma warning disable CA1063

        #endregion
    }
}
