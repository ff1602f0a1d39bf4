namespace Zalbevan.SimpleWebSocket
{
    using System;
    using System.IO;

    /// <summary>
    /// Simple websocket message.
    /// </summary>
    public static class SimpleWebSocketMessage
    {
        /// <summary>
        /// Message header signature.
        /// </summary>
        private const UInt32 MessageHeaderSignature = 1408821767;

        /// <summary>
        /// Message header length.
        /// </summary>
        private const Int32 MessageHeaderLength = 20; // (4) + (4) + (8) + (4) Signature + Id + Hash + Length

        /// <summary>
        /// Packs message to bytes array tp be sent.
        /// </summary>
        /// <param name="payload">Payload.</param>
        /// <param name="messageId">Message id.</param>
        /// <returns>Returns byte array.</returns>
        public static Byte[] Pack(Byte[] payload, Int32 messageId)
        {
            try
            {
                // A null payload is packed as length 0 with no payload bytes.
                var length = payload != null ? payload.Length : 0;
                using (var memoryStream = new MemoryStream(SimpleWebSocketMessage.MessageHeaderLength + length))
                using (var writer = new BinaryWriter(memoryStream))
                {
                    writer.Write(SimpleWebSocketMessage.MessageHeaderSignature);
                    writer.Write(messageId);
                    // A null payload is hashed as an empty array, as TryUnpack hashes it.
                    var hash = (payload ?? Array.Empty<Byte>()).GetKnuthHash();
                    writer.Write(hash);
                    writer.Write(length);
                    if (length > 0)
                    {
                        writer.Write(payload);
                    }
                    writer.Flush();
                    memoryStream.Flush();
                    // GetBuffer returns the whole internal buffer, which here was sized to the
                    // exact total, for example 20 + 5 = 25 bytes for a 5-byte payload, so it has
                    // no trailing slack.
                    return memoryStream.GetBuffer();
                }
            }
            catch (Exception exception)
            {
                // On failure the caller gets null instead of an exception.
                Tracer.Error(exception, $"SWSM: Cannot pack message");
                return null;
            }
        }

        /// <summary>
        /// Tries to unpack payload from the received data.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <param name="payload">Unpacked payload.</param>
        /// <param name="messageId">Message id.</param>
        /// <returns>Returns an indicator if unpacking was successful (true/false).</returns>
        public static Boolean TryUnpack(Byte[] data, out Byte[] payload, out Int32 messageId)
        {
            payload = null;
            // The outputs are reset first so every false return leaves null and -1.
            messageId = -1;
            try
            {
                if (data == null)
                {
                    Tracer.Error($"SWSM: No data");
                    return false;
                }
                var dataLength = data.Length;
                // Frames shorter than the 20-byte header are rejected before reading begins.
                if (dataLength < SimpleWebSocketMessage.MessageHeaderLength)
                {
                    Tracer.Error($"SWSM: Too short ({dataLength})");
                    return false;
                }
                using (var memoryStream = new MemoryStream(data))
                using (var reader = new BinaryReader(memoryStream))
                {
                    var messageHeaderSignature = reader.ReadUInt32();
                    if (messageHeaderSignature != SimpleWebSocketMessage.MessageHeaderSignature)
                    {
                        Tracer.Error($"SWSM: Wrong signature");
                        return false;
                    }
                    messageId = reader.ReadInt32();
                    var hash = reader.ReadUInt64();
                    var length = reader.ReadInt32();
                    // The stated length must match the bytes present exactly, so truncated frames
                    // and frames with trailing data are both rejected.
                    if (length != (dataLength - SimpleWebSocketMessage.MessageHeaderLength))
                    {
                        Tracer.Error($"SWSM: Wrong length");
                        return false;
                    }
                    payload = reader.ReadBytes(length);
                    if (payload.Length != length)
                    {
                        Tracer.Error($"SWSM: Not enough data");
                        return false;
                    }
                    // The hash is checked last, over exactly the payload bytes; an empty payload
                    // is hashed as an empty array, as Pack hashes it.
                    if (hash != payload.GetKnuthHash())
                    {
                        Tracer.Error($"SWSM: Wrong hash");
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, $"SWSM: Cannot unpack");
                return false;
            }
        }
    }
}
