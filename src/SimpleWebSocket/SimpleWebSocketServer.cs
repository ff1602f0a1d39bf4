/*
 * Hosts a WebSocket server that unpacks each incoming frame into a payload and message id, hands
 * it to overridable handlers, and sends any reply back packed with the same id. A derived class
 * implements Start by calling StartServer. StartServer creates the server and registers
 * SimpleWebSocketListener instances that report back through the ISimpleWebSocketCallback methods.
 * The shared encoding decides whether payloads reach the byte[] or string overloads. When logging
 * is enabled, every message in or out is also written to its own file.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using WebSocketSharp;
using WebSocketSharp.Server;
using System.Runtime.CompilerServices;

namespace Zalbevan.SimpleWebSocket
{
    /// <summary>
    /// A null WebSocketServer means not running: each start and stop path, including failures,
    /// leaves the property either set to a started server or null.
    /// </summary>
    public abstract class SimpleWebSocketServer : IDisposable, ISimpleWebSocketCallback
    {
        private string _logDirectoryPath = null;
        /// <summary>
        /// Null selects binary mode; otherwise payloads are decoded and encoded as text with this
        /// encoding in both directions.
        /// </summary>
        private readonly Encoding _encoding = null;
        /// <summary>
        /// Stays "bin" unless the encoding constructor receives a non-null encoding, which switches
        /// it to "txt" so log file names reflect text content.
        /// </summary>
        private readonly string _logFileExtension = "bin";

        /// <summary>
        /// Derived classes implement this, typically by calling StartServer with their own port,
        /// path and log folder.
        /// </summary>
        public abstract bool Start();

        protected WebSocketServer WebSocketServer { get; private set; }

        /// <summary>
        /// Reads 0 whenever no server exists, before start or after stop.
        /// </summary>
        public int Port => WebSocketServer?.Port ?? 0;

        // Used to track whether dispose has been called.
        private bool _disposed = false;

        public SimpleWebSocketServer()
        {
        }

        public SimpleWebSocketServer(Encoding encoding)
        {
            _encoding = encoding;
            if (_encoding != null)
            {
                _logFileExtension = "txt";
            }
        }

        // Stop server
        public virtual void Stop() => this.StopServer();

        // Start WebSocket server
        protected bool StartServer(int fixedPort, string rootPath, string logDirectoryName)
        {
            try
            {
                Tracer.Trace($"SWSS: Starting simple WebSocket server on port {fixedPort}");

                // Check whether we have already started
                if (this.WebSocketServer != null)
                {
                    // A second start is refused rather than replacing the running server.
                    Tracer.Error($"SWSS: Already started on port {this.Port}");
                    return false;
                }

                // Get free port
                var port = fixedPort;
                if (port <= 0)
                {
                    // A non-positive fixedPort asks for any free port, so fixedPort 0 lets the
                    // system choose while 8080 is used as given.
                    port = NetworkHelpers.GetFreeTcpPort();
                }
                // The free-port helper returning 0 is treated as failure.
                if (port == 0)
                {
                    Tracer.Error("SWSS: Cannot get free port");
                    return false;
                }

                Tracer.Trace($"SWSS ({this.Port}): Starting on port {port}");

                // Check whether we are logging
                if (string.IsNullOrEmpty(logDirectoryName))
                {
                    Tracer.Trace($"SWSS ({this.Port}): Logging not set up");
                }
                else
                {
                    var flagPath = Path.Combine(Helpers.GetZalbevanDataDirectory(), "enablewslogs");
                    // Message logging needs the enablewslogs flag file in the data directory, or
                    // file or verbose tracing turned on.
                    if (File.Exists(flagPath) || Tracer.IsLogFileEnabled() || Tracer.IsVerboseEnabled())
                    {
                        this._logDirectoryPath = Path.Combine(Tracer.GetLogFileDirectory(), logDirectoryName);
                        // Clears logs from the previous run; WriteMessageToFile recreates the
                        // folder on first write.
                        IoHelpers.DeleteDirectory(this._logDirectoryPath);

                        Tracer.Trace($"SWSS ({this.Port}): Logging started");
                    }
                    else
                    {
                        Tracer.Trace($"SWSS ({this.Port}): Logging not started");
                    }
                }

                this.WebSocketServer = new WebSocketServer(port);

                // Redirect logs
                this.WebSocketServer.Log.EnableTraces();

                // Add services
                this.WebSocketServer.AddWebSocketService<SimpleWebSocketListener>(rootPath, (listener) => { listener.SetCallback(this); });

                // Start server
                this.WebSocketServer.Start();

                Tracer.Trace($"SWSS ({this.Port}): Started");

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error($"SWSS: Error starting WebSocket server", ex);
                // Clears a partially built server so a later StartServer call can try again.
                this.WebSocketServer = null;
                return false;
            }
        }

        // Stop WebSocket server
        protected void StopServer()
        {
            try
            {
                if (this.WebSocketServer != null)
                {
                    Tracer.Trace($"SWSS ({this.Port}): Stopping");

                    this.WebSocketServer.Stop();
                    this.WebSocketServer = null;

                    Tracer.Trace("SWSS: Stopped");
                }
            }
            catch (Exception ex)
            {
                Tracer.Error("SWSS: Error stopping WebSocket server", ex);
                // Treated as stopped even when Stop throws, so the server can be started again.
                this.WebSocketServer = null;
            }
        }

        // Process a method call
        protected virtual byte[] ProcessMessage(byte[] message) => null;

        // Process a method call
        protected virtual string ProcessMessage(string message) => null;

        // Process an event
        protected virtual void ProcessEvent(byte[] message) { }

        // Process an event
        protected virtual void ProcessEvent(string message) { }

        // Send an event
        protected void SendEvent(byte[] message) => Send(message, 0);

        // Send an event
        protected void SendEvent(string message) => Send(message, 0);

        public void OnConnectionOpen()
        { }

        public void OnConnectionClosed()
        { }

        public void OnErrorReceived(string message, Exception ex)
        { }

        public void OnMessageReceived(byte[] data)
        {
            try
            {
                // Process request
                if (SimpleWebSocketMessage.TryUnpack(data, out var message, out var messageId)) // Valid message
                {
                    // Logged before dispatch, so the request is on disk even if its handler
                    // throws.
                    this.WriteMessageToFile(message, messageId, true);

                    // Send call or event
                    if (messageId == 0) // Event
                    {
                        if (this._encoding == null) // Binary
                        {
                            this.ProcessEvent(message);
                        }
                        else // Text
                        {
                            this.ProcessEvent(this._encoding.GetString(message));
                        }
                    }
                    else // Call
                    {
                        if (this._encoding == null) // Binary
                        {
                           // The default handlers return null; that null still goes to Send, where
                           // Pack decides whether anything can be sent.
                           var rm = this.ProcessMessage(message);
                            this.Send(rm, messageId);
                        }
                        else // Text
                        {
                            var rm = this.ProcessMessage(this._encoding.GetString(message));
                            this.Send(rm, messageId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from handlers are caught here so one bad message does not stop the
                // listener.
                Tracer.Error(ex, $"SWSS ({this.Port}): Cannot process message '{this.Port}'");
            }
        }

        /// <summary>
        /// Without a configured encoding, strings go out as UTF-8; a null string goes out empty, as
        /// a null array does.
        /// </summary>
        private void Send(string message, int messageId) => Send(message == null ? null : (this._encoding ?? Encoding.UTF8).GetBytes(message), messageId);

        private void Send(byte[] message, int messageId)
        {
            try
            {
                // Prefixes the payload with the id; events from SendEvent use id 0.
                var rm = SimpleWebSocketMessage.Pack(message, messageId);
                if (rm == null)
                {
                    // A null packed result is logged and nothing is sent or written to file.
                    Tracer.Error($"SWSS ({this.Port}): Cannot send message {messageId}");
                    return;
                }

                // Outgoing messages are logged before the running check, so they are recorded even
                // when no server is up.
                this.WriteMessageToFile(message, messageId, false);

                // With no server or no registered services there is nowhere to send.
                if ((this.WebSocketServer?.WebSocketServices?.Count ?? 0) == 0)
                {
                    return;
                }

                // Sends to every session of every service, so a reply to one client's call also
                // reaches all other connected clients.
                foreach (var host in this.WebSocketServer.WebSocketServices.Hosts)
                {
                    foreach (var session in host.Sessions.Sessions)
                    {
                        session.Context.WebSocket.Send(rm);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"SWSS ({this.Port}): Cannot send message");
            }
        }

        private void WriteMessageToFile(byte[] message, int messageId, bool isRequest)
        {
            if (string.IsNullOrEmpty(this._logDirectoryPath))
            {
                return;
            }

            var type = isRequest ? "IN" : "OUT";

            try
            {
                // Each message gets a file named by timestamp, id and direction, for example a
                // reply to call 7 in text mode ends in ___7___OUT.txt.
                var path = Path.Combine(this._logDirectoryPath, $"{Tracer.GetDateTime()}___{messageId}___{type}.{this._logFileExtension}");
                IoHelpers.EnsureDirectoryExists(this._logDirectoryPath);
                File.WriteAllBytes(path, message);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"SWSS ({this.Port}): Cannot write message {messageId} {type} to file");
            }
        }

        // Dispose object
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (!this._disposed)
            {
                if (disposing)
                {
                    if (this.WebSocketServer != null)
                    {
                        // Goes through the virtual Stop so a derived class's shutdown logic also
                        // runs.
                        this.Stop();
                    }
                }

                this._disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            this.Dispose(true);
            // Tells the runtime that cleanup is done, so no finalizer needs to run for this
            // object.
            GC.SuppressFinalize(this);
        }
    }
}
