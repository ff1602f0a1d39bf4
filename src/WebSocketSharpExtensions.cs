/*
 * Routes WebSocketSharp logger output into Tracer and tests whether a WebSocket is open.
 */
using System;
using WebSocketSharp;

namespace Zalbevan
{
    public static class WebSocketSharpExtensions
    {
        /// <summary>
        /// Leaves the logger unchanged when it is null or tracing is off. Otherwise Trace level is
        /// used when verbose tracing is on, and Info when it is not.
        /// </summary>
        public static void EnableTraces(this Logger logger)
        {
            if (logger != null && Tracer.IsEnabled())
            {
                logger.Output = WebSocketTrace;
                logger.Level = Tracer.IsVerboseEnabled() ? LogLevel.Trace : LogLevel.Info;
            }
        }

        /// <summary>
        /// Maps WebSocketSharp levels to TraceType: Info becomes Trace, and Debug and Trace become
        /// Verbose, which is also the default for any other level. The second, string argument is
        /// ignored, and only the message is traced, prefixed 'WS: '.
        /// </summary>
        private static void WebSocketTrace(LogData logData, String _)
        {
            var type = TraceType.Verbose;
            switch (logData.Level)
            {
                case LogLevel.Fatal:
                    type = TraceType.Fatal;
                    break;

                case LogLevel.Error:
                    type = TraceType.Error;
                    break;

                case LogLevel.Warn:
                    type = TraceType.Warning;
                    break;

                case LogLevel.Info:
                    type = TraceType.Trace;
                    break;

                case LogLevel.Debug:
                case LogLevel.Trace:
                    type = TraceType.Verbose;
                    break;
            }

            Tracer.Trace($"WS: {logData.Message}", type);
        }

        /// <summary>
        /// Checks if a WebSocket is non-null and in connected state
        /// </summary>
        /// <param name="webSocket"></param>
        /// <returns></returns>
        public static Boolean IsConnected(this WebSocket webSocket) => (webSocket != null) && (webSocket.ReadyState == WebSocketState.Open);
    }
}
