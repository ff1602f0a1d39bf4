/*
 * Shared defaults for the JSON settings: enums written as strings, indented output, type names for
 * objects, and use of non-public default constructors. Deserialization errors are logged, and the
 * object acts as its own trace writer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Diagnostics;

namespace Zalbevan
{
    // Base class for ZalbevanJsonSerializerSettings and ZalbevanJsonDeserializerSettings
    public class ZalbevanJsonSettings : JsonSerializerSettings, ITraceWriter
    {
        public ZalbevanJsonSettings()
        {
            Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
            Formatting = Formatting.Indented;
            TypeNameHandling = TypeNameHandling.Objects;
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor;
            // The handler only logs and does not set Handled, so the error still propagates to the
            // caller.
            Error += (s, e) => Tracer.Warning($"JSON.NET: '{e.ErrorContext.Error.Message}' at '{e.ErrorContext.Path}'");
            TraceWriter = this;
        }

        /// <summary>
        /// With a Warning filter, only warnings and errors reach Trace.
        /// </summary>
        public TraceLevel LevelFilter => TraceLevel.Warning;

        public void Trace(TraceLevel level, string message, Exception ex)
        {
            Tracer.Trace(level, message, ex);
            Helpers.BreakInDebug();
        }
    }
}
