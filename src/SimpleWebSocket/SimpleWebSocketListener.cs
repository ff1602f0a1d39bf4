namespace Zalbevan.SimpleWebSocket
{
    using WebSocketSharp;

    /// <summary>
    /// Websocket listener.
    /// </summary>
    internal class SimpleWebSocketListener : WebSocketSharp.Server.WebSocketBehavior
    {
        /// <summary>
        /// Stays null until SetCallback runs; every handler uses a null-conditional call, so events
        /// before then are only traced.
        /// </summary>
        private ISimpleWebSocketCallback _callback;

        /// <summary>
        /// Sets callback.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public void SetCallback(ISimpleWebSocketCallback callback) => this._callback = callback;

        /// <summary>
        /// Invoked when a connection is opened.
        /// </summary>
        protected override void OnOpen()
        {
            Tracer.Trace($"SWSL: WebSocket open");
            this._callback?.OnConnectionOpen();
        }

        /// <summary>
        /// Invoked before a connection closes.
        /// </summary>
        /// <param name="e">Close event arguments.</param>
        protected override void OnClose(CloseEventArgs e)
        {
            Tracer.Trace($"SWSL: WebSocket close reason '{e.Reason}' code {e.Code} was clean '{e.WasClean}'");
            this._callback?.OnConnectionClosed();
        }

        /// <summary>
        /// Invoked when an error occurs.
        /// </summary>
        /// <param name="e">Error event arguments.</param>
        protected override void OnError(ErrorEventArgs e)
        {
            Tracer.Trace($"SWSL: WebSocket error '{e.Message}' {e.Exception?.GetType()?.Name} {e.Exception?.Message}");
            this._callback?.OnErrorReceived(e.Message, e.Exception);
        }

        /// <summary>
        /// Invoked when a message is received.
        /// </summary>
        /// <param name="e">Message event arguments.</param>
        protected override void OnMessage(MessageEventArgs e)
        {
            if (e.IsText)
            {
                // Only a 128-character extract of a text message is logged; text messages are
                // never forwarded.
                Tracer.Trace($"SWSL: WebSocket text message {e.Data.GetExtract(128)}");
            }
            else if (e.IsBinary)
            {
                Tracer.Trace($"SWSL: WebSocket binary message ({e.RawData.Length})");
                // Only binary frames reach the callback, as raw bytes still carrying the message
                // header.
                this._callback?.OnMessageReceived(e.RawData);
            }
            else if (e.IsPing)
            {
                Tracer.Trace($"SWSL: WebSocket ping message");
            }
            else
            {
                Tracer.Trace($"SWSL: WebSocket unknown message");
            }
        }
    }
}
