namespace Zalbevan.SimpleWebSocket
{
    using System;

    /// <summary>
    /// Receives what the listener of a WebSocket connection hears.
    /// </summary>
    public interface ISimpleWebSocketCallback
    {
        void OnConnectionOpen();

        void OnConnectionClosed();

        void OnErrorReceived(String message, Exception ex);

        /// <summary>
        /// Gets the raw bytes of a binary frame, message header included.
        /// </summary>
        void OnMessageReceived(Byte[] data);
    }

    /// <summary>
    /// Contains arguments for a closed connection event.
    /// </summary>
    public class ConnectionClosedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the code.
        /// </summary>
        public UInt16 Code { get; }

        /// <summary>
        /// Gets the reason.
        /// </summary>
        public String Reason { get; }

        /// <summary>
        /// Gets an indicator if the connection was closed in a clean way.
        /// </summary>
        public Boolean WasClean { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionClosedEventArgs"/>.
        /// </summary>
        /// <param name="code">Code.</param>
        /// <param name="reason">Reason.</param>
        /// <param name="wasClean">Indicator if the connection was closed in a clean way.</param>
        public ConnectionClosedEventArgs(UInt16 code, String reason, Boolean wasClean)
        {
            // Holds the close code, the reason and the clean flag for a closed connection.
            this.Code = code;
            this.Reason = reason;
            this.WasClean = wasClean;
        }
    }

    /// <summary>
    /// Contains arguments for a message received event.
    /// </summary>
    public class EventReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the data.
        /// </summary>
        public Byte[] Data { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventReceivedEventArgs"/>.
        /// </summary>
        /// <param name="data">Data.</param>
        public EventReceivedEventArgs(Byte[] data) => this.Data = data;
    }

    /// <summary>
    /// Contains arguments for an error event.
    /// </summary>
    public class ErrorOccurredEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the message.
        /// </summary>
        public String Message { get; }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorOccurredEventArgs"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="exception">Exception.</param>
        public ErrorOccurredEventArgs(String message, Exception exception)
        {
            this.Message = message;
            this.Exception = exception;
        }
    }
}
