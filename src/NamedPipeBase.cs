/*
 * Runs a named-pipe server on one pipe name and a client that sends to another, so two peers talk
 * when each one's own name is the other's target name. Start stores either a string or a stream
 * callback and runs ServerLoop on a long-running task. The loop keeps one server instance waiting
 * at a time and hands each accepted connection to HandleConnection on its own task. Both
 * directions use Write and Read, which frame each message as a four-byte length followed by the
 * payload. _listeningStream is shared between the loop and the handlers, and Stop only signals the
 * loop to end.
 */
namespace Zalbevan
{
    using System;
    using System.IO;
    using System.IO.Pipes;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;
    using System.Threading.Tasks;

    public abstract class NamedPipeBase : IDisposable
    {
        private readonly String _thisPipeName;
        private readonly String _thatPipeName;
        /// <summary>
        /// Start sets only one of these two callbacks, and HandleConnection uses string mode
        /// whenever _stringCallback is not null.
        /// </summary>
        private Action<Stream> _streamCallback;
        private Func<String, String> _stringCallback;
        /// <summary>
        /// This is manual-reset, so once Stop sets it, it stays signalled until the WaitAny sees
        /// it. Start resets it before running a new loop.
        /// </summary>
        private readonly EventWaitHandle _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Holds the newest instance waiting for a client. It is volatile because handlers on other
        /// tasks poll it to learn that the loop has moved on.
        /// </summary>
        private volatile NamedPipeServerStream _listeningStream;

        /// <summary>
        /// In milliseconds: the client connect timeout, and the longest a handler spins before
        /// disposing its instance.
        /// </summary>
        public Int32 SendTimeout { get; set; } = 1000; // 1 second

        internal NamedPipeBase(String thisPipeName, String thatPipeName)
            => (_thisPipeName, _thatPipeName) = (thisPipeName, thatPipeName);

        public void Dispose() => this.Stop();

        public void Start(Func<String, String> callback) => this.Start(null, callback);

        public void Start(Action<Stream> callback) => this.Start(callback, null);

        private void Start(Action<Stream> streamCallback, Func<String, String> stringCallback)
        {
            // Callbacks
            _streamCallback = streamCallback;
            _stringCallback = stringCallback;

            // Server thread
            _shutdownEvent.Reset();
            Helpers.StartNewTask(() => this.ServerLoop(), TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach);
        }

        /// <summary>
        /// UTF-8 without a byte-order mark and without throwing on invalid bytes, shared by the
        /// server and client sides.
        /// </summary>
        private static readonly System.Text.Encoding Encoding = new System.Text.UTF8Encoding(false, false);

        private void ServerLoop()
        {
            try
            {
                // Permissions (Windows only: elsewhere pipe security and message mode are not supported)
                PipeSecurity security = null;
                // On Windows, read/write goes to the built-in Users group and to authenticated
                // users, and full control goes to the current identity's owner.
                if (Helpers.IsWindows())
                {
                    security = new PipeSecurity();
                    var sidEveryone = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                    security.AddAccessRule(new PipeAccessRule(sidEveryone, PipeAccessRights.ReadWrite, AccessControlType.Allow));
                    var sidAuthenticated = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                    security.SetAccessRule(new PipeAccessRule(sidAuthenticated, PipeAccessRights.ReadWrite, AccessControlType.Allow));
                    security.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().Owner, PipeAccessRights.FullControl, AccessControlType.Allow));
                }

                // Each pass creates one instance (at most 10 exist for the name, with 4096-byte
                // buffers), then either exits on shutdown or loops to listen again once a client
                // connects.
                while (true) // for ever
                {
                    // Serve connection
                    var stream = new NamedPipeServerStream(_thisPipeName, PipeDirection.InOut, 10, Helpers.IsWindows() ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte, PipeOptions.WriteThrough | PipeOptions.Asynchronous, 4096, 4096, security);
                    _listeningStream = stream;
                    try
                    {
                        // A client already waiting completes the call at once, on this thread;
                        // the handler runs on its own task, as it waits for this loop to listen on
                        // the next instance.
                        var iar = stream.BeginWaitForConnection(ar => Task.Run(() => this.HandleConnection(ar)), stream);
                        // Index 0 means a client connected, and index 1 means Stop set the
                        // shutdown event.
                        var index = WaitHandle.WaitAny(new WaitHandle[] { iar.AsyncWaitHandle, _shutdownEvent });
                        if (1 == index)
                        {
                            // tell the world we are going down
                            Tracer.Trace($"Shutting down named pipe server '{_thisPipeName}'");
                            stream.Close();
                            stream.Dispose();
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure releases only this instance, and the loop continues with a new
                        // one.
                        Tracer.Error(ex, $"Error in looping named pipe server '{_thisPipeName}'");
                        stream.Close();
                        stream.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only when code outside the per-instance try fails, such as the security
                // setup, and the server then stops listening.
                Tracer.Error(ex, $"Error in named pipe server loop '{_thisPipeName}'");
            }
        }

        private void HandleConnection(IAsyncResult iar)
        {
            try
            {
                var stream = iar.AsyncState as NamedPipeServerStream;
                try
                {
                    stream.EndWaitForConnection(iar);
                }
                catch (ObjectDisposedException)
                {
                    Tracer.Trace($"Ended handling named pipe server message '{_thisPipeName}'");
                    return;
                }

                // In string mode, one framed request is decoded, passed to the callback, and its
                // reply is written back. A null or empty reply goes out as length 0, and "ok" goes
                // out as length 2 plus two bytes.
                if (_stringCallback != null)
                {
                    // Receive
                    this.Read(stream, out var request);
                    var requestString = Encoding.GetString(request);

                    // Callback
                    var responseString = _stringCallback(requestString);
                    var response = String.IsNullOrEmpty(responseString) ? null : Encoding.GetBytes(responseString);

                    // Respond
                    this.Write(stream, response);
                }
                else
                {
                    // In stream mode, the callback reads and writes the pipe by its own rules.
                    _streamCallback?.Invoke(stream);
                    stream.Flush();
                }

                stream.Disconnect();
                // Under Mono all instances share one listening socket, which the last instance
                // closes when disposed, so the next instance must listen first.
                SpinWait.SpinUntil(() => _listeningStream != stream, this.SendTimeout);
                // If no newer instance appears, the spin gives up after SendTimeout ms and the
                // stream is disposed anyway.
                stream.Dispose();
            }
            catch (Exception ex)
            {
                Tracer.Error($"Error in handling named pipe server message '{_thisPipeName}'", ex);
                // A failed exchange frees its instance too, once the next one listens.
                var failed = iar.AsyncState as NamedPipeServerStream;
                SpinWait.SpinUntil(() => _listeningStream != failed, this.SendTimeout);
                failed?.Dispose();
            }
        }

        /// <summary>
        /// Only sets the event; handlers that are already running finish on their own.
        /// </summary>
        public void Stop()
        {
            try
            {
                _shutdownEvent.Set();
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Error shutting down named pipe server '{_thisPipeName}'");
            }
        }

        // Utf-8

        public Boolean Send(String request) => this.SendAndReceive(request, out var _);

        /// <summary>
        /// A null request makes GetBytes throw, which returns false. An empty reply gives a null
        /// response with true, so only the return value signals failure.
        /// </summary>
        public Boolean SendAndReceive(String request, out String response)
        {
            try
            {
                var requestBytes = Encoding.GetBytes(request);
                if (this.SendAndReceive(requestBytes, out var responseBytes))
                {
                    response = (responseBytes?.Length > 0) ? Encoding.GetString(responseBytes) : null;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"Error sending message to named pipe '{_thatPipeName}'");
            }
            response = null;
            return false;
        }

        // Bytes

        public Boolean Send(Byte[] request) => this.SendAndReceive(request, out var _);

        /// <summary>
        /// Connects within SendTimeout ms, writes one framed request and reads one framed reply.
        /// Any failure, including a timeout, returns false with a null response.
        /// </summary>
        public Boolean SendAndReceive(Byte[] request, out Byte[] response)
        {
            // Create named pipe client stream
            try
            {
                using (var stream = new NamedPipeClientStream(_thatPipeName))
                {
                    // Connect
                    stream.Connect(this.SendTimeout);

                    // Send
                    this.Write(stream, request);

                    // Receive
                    this.Read(stream, out response);

                    // Done
                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"Error sending message to named pipe '{_thatPipeName}'");
                response = null;
                return false;
            }
        }

        // Data exchange: <Int32 Length><Data>

        private void Read(Stream stream, out Byte[] response)
        {
            // Read response length
            var length = new Byte[4];
            stream.Read(length, 0, length.Length);
            var responseLength = BitConverter.ToInt32(length, 0);

            // A negative length throws, which ends the exchange in the caller's catch.
            if (responseLength < 0)
            {
                throw new InvalidDataException($"Invalid message length {responseLength}");
            }

            // Read response as it arrives
            using (var received = new MemoryStream())
            {
                var buffer = new Byte[4096];
                var remaining = responseLength;
                // Reads at most 4096 bytes and never more than remaining, so the bytes after this
                // message stay in the pipe. For example, length 10000 reads 4096, 4096, then 1808.
                // An early end of stream returns the shorter data.
                while (remaining > 0)
                {
                    var read = stream.Read(buffer, 0, Math.Min(buffer.Length, remaining));
                    if (read <= 0)
                    {
                        break;
                    }
                    received.Write(buffer, 0, read);
                    remaining -= read;
                }
                response = received.ToArray();
            }
        }

        private void Write(Stream stream, Byte[] data)
        {
            // Send length
            Int32 dataLength = data?.Length ?? 0;
            // Null data is framed as length 0 with no payload, and Read returns it as an empty
            // array.
            var length = BitConverter.GetBytes(dataLength);

            // Send length and data
            stream.Write(length, 0, length.Length);
            if (dataLength > 0)
            {
                stream.Write(data, 0, data.Length);
            }
            // Flushing lets the peer, blocked in Read, get the frame before this side waits for
            // the reply.
            stream.Flush();
        }
    }
}
