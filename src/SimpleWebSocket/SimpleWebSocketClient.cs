/*
 * Wraps a websocket-sharp connection to offer one-way sends, request/response calls matched by a
 * numeric message id, and unsolicited events from the server. Each outgoing payload is packed
 * together with an id. SendAndReceive registers a wait handle under a fresh id, sends, and then
 * blocks until one of three things happens: the socket's message handler stores the matching reply
 * and signals the handle, the timeout elapses, or Disconnect signals the shared disconnect event.
 * Incoming binary frames with id 0 are raised as events instead. Connect must succeed before
 * anything can be sent, and a close from the remote side raises ConnectionClosed and disposes the
 * client.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;

using WebSocketSharp;

using WebSocket = WebSocketSharp.WebSocket;
using Encoding = System.Text.Encoding;

namespace Zalbevan.SimpleWebSocket
{
    /// <summary>
    /// The state shared between caller threads and websocket-sharp callbacks is held in concurrent
    /// dictionaries and wait handles. The socket reference itself is only swapped by Connect and
    /// Disconnect.
    /// </summary>
    public class SimpleWebSocketClient : IDisposable
    {
        //#region Events

        // ----- events and invocations

        /// <summary>
        /// Event received
        /// </summary>
        public event EventHandler<EventReceivedEventArgs> EventReceived;

        /// <summary>
        /// Error occurred (websocket error)
        /// </summary>
        public event EventHandler<ErrorOccurredEventArgs> ErrorOccurred;

        /// <summary>
        /// Connected closed
        /// </summary>
        public event EventHandler<ConnectionClosedEventArgs> ConnectionClosed;

        //#endregion

        //#region Properties

        public Boolean IsConnected()
            => _webSocket?.ReadyState == WebSocketState.Open;

        /// <summary>
        /// Message timeout in millis
        /// </summary>
        public Int32 MessageTimeout { get; set; } = 5000;

        //#endregion

        //#region Methods

        public Boolean Connect(String url)
        {
            // A non-null socket means a session is already active or was never torn down.
            // Disconnect and the failure path below both null it so that Connect can be called
            // again.
            Tracer.Trace($"WSC: Connecting '{url}'");

            if (_webSocket != null)
            {
                Tracer.Error($"WSC: Already connected");
                return false;
            }

            try
            {
                _webSocket = new WebSocket(url);
                // The handlers are attached only after the handshake succeeds, so a failed attempt
                // never routes callbacks into this instance.
                _webSocket.Log.EnableTraces();
                _webSocket.Connect();
                if (_webSocket.IsConnected())
                {
                    Tracer.Trace($"WSC: WebSocket connected");
                    _webSocket.OnMessage += this.OnWebSocketMessage;
                    _webSocket.OnError += this.OnWebSocketError;
                    _webSocket.OnClose += this.OnWebSocketClose;

                    _url = url;
                    // Re-arms the manual-reset disconnect event, which a previous Disconnect left
                    // signalled. Without this, every SendAndReceive would return false at once.
                    _disconnectingResetEvent.Reset();

                    Tracer.Trace($"WSC: Connected");
                    return true;
                }
                else
                {
                    Tracer.Error($"WSC: Cannot connect '{url}', state '{_webSocket.ReadyState}'");
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"WSC: Cannot connect '{url}'");
            }
            // Shut it down
            Helpers.TryExecuteAction(() => _webSocket?.Close());
            // Reached on both a failed handshake and an exception. The half-built socket is
            // closed, with any error swallowed, and then dropped so a retry passes the null check.
            _webSocket = null;
            return false;
        }

        public void Disconnect()
        {
            // Setting the disconnect event first wakes every caller blocked in SendAndReceive,
            // which then returns false instead of waiting out MessageTimeout.
            Tracer.Trace($"WSC: Disconnecting '{_url}'");
            try
            {
                // Stop outstanding calls
                _disconnectingResetEvent.Set();

                if (_webSocket != null)
                {
                    // The handlers are detached before Close, so this deliberate close is not
                    // routed to OnWebSocketClose and its Dispose call.
                    _webSocket.OnMessage -= this.OnWebSocketMessage;
                    _webSocket.OnError -= this.OnWebSocketError;
                    _webSocket.OnClose -= this.OnWebSocketClose;
                    _webSocket.Close(CloseStatusCode.Normal);
                }
                Tracer.Trace($"WSC: Disconnected");
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"WSC: Cannot disconnect '{_url}'");
            }
            finally
            {
                // Cleared in finally so that even a failed close leaves the client ready for a new
                // Connect.
                _webSocket = null;
                _url = null;
            }
        }

        public Boolean Send(String text)
            => this.Send(text, Encoding.UTF8);

        public Boolean Send(String text, Encoding encoding)
        {
            try
            {
                // A null encoding throws here and is caught below, so the caller gets false rather
                // than an exception.
                encoding.CheckNullArgument(nameof(encoding));
                Tracer.Trace($"WSC: Sending '{text}'");
                var data = encoding.GetBytes(text);
                return this.Send(data);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"WSC: Cannot send '{_url}'");
                return false;
            }
        }

        public Boolean Send(Byte[] request)
        {
            try
            {
                // Message id 0 marks a fire-and-forget send. The receiver treats id 0 as an event,
                // so no reply is tracked.
                if (!this.Send(request, 0))
                {
                    Tracer.Trace($"WSC: Error sending request");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"WSC: Cannot send '{_url}'");
                return false;
            }
        }

        /// <summary>
        /// Succeeds only if a reply arrives and EqualsNoCase matches it against "OK". Any other
        /// reply text yields false.
        /// </summary>
        public Boolean SendAndReceiveOk(String request)
            => this.SendAndReceive(request, out var response)
               && response.EqualsNoCase("OK");

        public Boolean SendAndReceive(String request, out String response)
            => this.SendAndReceive(request, out response, Encoding.UTF8);

        public Boolean SendAndReceive(String request, out String response, Encoding encoding)
        {
            try
            {
                request.CheckNullArgument(nameof(request));
                encoding.CheckNullArgument(nameof(encoding));

                var bytes = encoding.GetBytes(request);
                if (this.SendAndReceive(bytes, out var responseData))
                {
                    response = encoding.GetString(responseData);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"WSC: Cannot send and receive '{_url}'");
            }
            // Any failure, including a null request or encoding, returns false with a null
            // response.
            response = null;
            return false;
        }

        public Boolean SendAndReceive(Byte[] request, out Byte[] response)
        {
            response = null;

            // Ids come from a shared counter, so concurrent callers get distinct ids: the first
            // call gets 1, the next 2, and so on. These never collide with the event id 0.
            var messageId = Interlocked.Increment(ref _messageId);
            try
            {
                using (var eventResetEvent = new EventWaitHandle(false, EventResetMode.ManualReset))
                {
                    // The handle is registered before sending, so a reply that arrives before
                    // WaitAny starts still finds it.
                    _responseEvents.TryAdd(messageId, eventResetEvent);

                    if (!this.Send(request, messageId))
                    {
                        return false;
                    }

                    // Wait for the response
                    var handles = new[] { _disconnectingResetEvent, eventResetEvent };
                    // WaitAny returns the lowest index among signalled handles. If disconnect and
                    // the reply are signalled together, disconnect wins. The default
                    // MessageTimeout of 5000 waits five seconds.
                    var index = WaitHandle.WaitAny(handles, this.MessageTimeout);

                    // Disconnecting
                    if (index == 0)
                    {
                        Tracer.Trace($"WSC: Message disconnecting {messageId}");
                        return false;
                    }
                    // Timeout
                    if (WaitHandle.WaitTimeout == index)
                    {
                        Tracer.Warning($"WSC: Message timeout {messageId}");
                        return false;
                    }

                    // Get response
                    if (!_responseMessages.TryRemove(messageId, out response))
                    {
                        Tracer.Warning($"WSC: No response {messageId}");
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"WSC: Cannot send and receive '{_url}'");
            }
            finally
            {
                // Always runs, so a timed-out or abandoned id is unregistered. A reply that
                // arrives later for it is then logged as unknown.
                _responseEvents.TryRemove(messageId, out _);
            }
            return false;
        }

        //#region Object

        /// <summary>Event received, override this method</summary>
        /// <param name="data">Received data</param>
        protected virtual void OnEventReceived(Byte[] data)
        {
        }

        //#endregion


        //#region Internal and private

        private Boolean Send(Byte[] request, Int32 messageId)
        {
            // Pack may return null, and in that case nothing is sent and the caller sees false.
            if (_webSocket.IsConnected())
            {
                var data = SimpleWebSocketMessage.Pack(request, messageId);
                if (data != null)
                {
                    _webSocket.Send(data);
                    return true;
                }
            }
            return false;
        }

        private void OnWebSocketMessage(Object sender, MessageEventArgs e)
        {
            // Text frames are ignored entirely. Only binary frames carry packed ids.
            if (e.IsBinary)
            {
                try
                {
                    if (SimpleWebSocketMessage.TryUnpack(e.RawData, out var responseData, out var messageId))
                    {
                        // Event?
                        if (0 == messageId)
                        {
                            // The overridable hook runs before the public EventReceived
                            // subscribers.
                            this.OnEventReceived(responseData);

                            this.EventReceived?.Invoke(this, new EventReceivedEventArgs(responseData));
                        }
                        // Response message
                        else
                        {
                            // The id is removed from the pending map before the reply is stored,
                            // so a duplicate reply for the same id falls into the unknown-message
                            // branch.
                            if (_responseEvents.TryRemove(messageId, out var wait))
                            {
                                _responseMessages.TryAdd(messageId, responseData);
                                wait.Set();
                            }
                            else
                            {
                                Tracer.Error($"WSC: Unknown message {messageId} '{_url}'");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Parse and handler exceptions are logged here, so they are not thrown back
                    // into websocket-sharp's callback.
                    Tracer.Error(ex, $"WSC: Cannot parse response '{_url}'");
                }
            }
        }

        private void OnWebSocketError(Object sender, ErrorEventArgs e)
        {
            Tracer.Warning($"WSC: Error '{e.Message}' exception {e.Exception?.GetType().Name} '{e.Exception?.Message}'");
            // Forwards the library error unchanged. The connection is not torn down here.
            this.ErrorOccurred?.Invoke(this, new ErrorOccurredEventArgs(e.Message, e.Exception));
        }

        private void OnWebSocketClose(Object sender, CloseEventArgs e)
        {
            Tracer.Trace($"WSC: Disconnected: code {e.Code} clean '{e.WasClean}' reason '{e.Reason}'");
            this.ConnectionClosed?.Invoke(this, new ConnectionClosedEventArgs(e.Code, e.Reason, e.WasClean));
            // A close that was not requested through Disconnect still cleans up: Dispose calls
            // Disconnect, which signals waiters and releases the socket.
            this.Dispose();
        }

        //#endregion

        //#region IDisposable

        protected virtual void Dispose(Boolean disposing)
        {
            // The _disposed flag makes disposal run once. Later calls, for example a remote close
            // after an explicit Dispose, do nothing.
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_webSocket != null)
                    {
                        this.Disconnect();
                    }
                    // The shared disconnect event is released here, so the instance cannot be
                    // reconnected after disposal.
                    _disconnectingResetEvent.Dispose();
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        //#endregion

        //#region Private fields

        private WebSocket _webSocket;
        /// <summary>
        /// This is only used in trace messages. Connect sets it and Disconnect clears it.
        /// </summary>
        private String _url;

        private Int32 _messageId;
        /// <summary>
        /// This map holds reply payloads from the moment the socket handler stores them until the
        /// waiting caller removes them.
        /// </summary>
        private readonly ConcurrentDictionary<Int32, Byte[]> _responseMessages = new ConcurrentDictionary<Int32, Byte[]>();
        /// <summary>
        /// This map holds pending ids mapped to the handle their caller waits on. The socket
        /// handler removes an entry when it delivers the reply.
        /// </summary>
        private readonly ConcurrentDictionary<Int32, EventWaitHandle> _responseEvents = new ConcurrentDictionary<Int32, EventWaitHandle>();
        /// <summary>
        /// This manual-reset event is shared by every waiter. It stays signalled after Disconnect
        /// until the next successful Connect resets it.
        /// </summary>
        private readonly EventWaitHandle _disconnectingResetEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

        private Boolean _disposed;

        //#endregion
    }
}
