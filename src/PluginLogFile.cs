/*
 * Mirrors a plugin's log messages to the shared Tracer and appends them to that plugin's own file
 * in a "plugin_logs" folder under the tracer's log directory. The constructor shortens the plugin
 * name and fixes the file path once. Each level method writes to the Tracer first and then appends
 * a formatted line to the file. The overloads that take an exception then log the exception's
 * whole inner-exception chain.
 */
namespace Zalbevan
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Threading;

    public class PluginLogFile
    {
        /// <summary>
        /// Shared by every instance and filled lazily by GetLogDirectoryPath on first use.
        /// </summary>
        private static string _logDirectoryPath;

        private readonly String _pluginName;
        private readonly String _logFilePath;

        private static String GetLogDirectoryPath()
        {
            // Computed only while the cache is null or empty, so a later change of the tracer's
            // directory is not picked up.
            if (String.IsNullOrEmpty(_logDirectoryPath))
            {
                _logDirectoryPath = Path.Combine(Tracer.GetLogFileDirectory(), "plugin_logs");
            }
            return _logDirectoryPath;
        }

        private static String GetLogFilePath(String pluginName)
        {
            // For example, plugin name "Foo" maps to "<log dir>/plugin_logs/Foo.log".
            return Path.Combine(GetLogDirectoryPath(), $"{pluginName}.log");
        }

        public static void Clear()
        {
            // Deletes the whole shared folder, which removes the log files of every plugin, not
            // only this instance's file.
            IoHelpers.DeleteDirectory(GetLogDirectoryPath());
        }

        public PluginLogFile(String pluginName)
        {
            pluginName.CheckNullArgument(nameof(pluginName));

            // The ".dll" suffix is stripped before "Plugin", so "MyPlugin.dll" becomes "MyPlugin"
            // and then "My". The lengths 4 and 6 are the lengths of the two suffixes.
            if (pluginName.EndsWithNoCase(".dll"))
            {
                pluginName = pluginName.Substring(0, pluginName.Length - 4);
            }
            if (pluginName.EndsWithNoCase("Plugin"))
            {
                pluginName = pluginName.Substring(0, pluginName.Length - 6);
            }

            _pluginName = pluginName;
            _logFilePath = GetLogFilePath(pluginName);
        }

        public Boolean Verbose(String text)
        {
            Tracer.Verbose(text);
            return Append(TraceType.Verbose, text);
        }

        public Boolean Verbose(Exception ex, String text)
        {
            // A single & is used so that the exception is logged even when appending the text
            // fails. TraceException always returns true, so the result depends only on the append.
            return Verbose(text) & TraceException(ex);
        }

        public Boolean Info(String text)
        {
            Tracer.Trace(text);
            return Append(TraceType.Trace, text);
        }

        public Boolean Info(Exception ex, String text)
        {
            return Info(text) & TraceException(ex);
        }

        public Boolean Warning(String text)
        {
            Tracer.Warning(text);
            return Append(TraceType.Warning, text);
        }

        public Boolean Warning(Exception ex, String text)
        {
            return Warning(text) & TraceException(ex);
        }

        public Boolean Error(String text)
        {
            Tracer.Error(text);
            return Append(TraceType.Error, text);
        }

        public Boolean Error(Exception ex, String text)
        {
            return Error(text) & TraceException(ex);
        }

        private Boolean Append(TraceType traceType, String text)
        {
            // The line holds the tracer timestamp, the managed thread id padded to width 3, the
            // level string and the text, separated by " | " and ending in CRLF. The append
            // helper's result is returned as is.
            return IoHelpers.AppendTextFile(_logFilePath, $"{Tracer.GetDateTime()} | {Thread.CurrentThread.ManagedThreadId,3:###} | {Tracer.GetTraceTypeString(traceType)} | {text}\r\n");
        }

        private Boolean TraceException(Exception ex)
        {
            // Walks the InnerException chain. Each level gets a short "---" line through Error,
            // which goes to both the Tracer and the file, and the full ToString goes only to the
            // Tracer.
            while (ex != null)
            {
                if (ex is Win32Exception win32Ex)
                {
                    // Shows the native error code in decimal and the HRESULT-style ErrorCode as 8
                    // hex digits.
                    Error($"--- ({ex.GetType().Name}) error {win32Ex.NativeErrorCode} or 0x{win32Ex.ErrorCode:X8} '{win32Ex.Message}'");
                    Tracer.Error(ex.ToString());
                }
                else
                {
                    Error($"--- ({ex.GetType().Name}) {ex.Message}");
                    Tracer.Error(ex.ToString());
                }
                if (ex is ReflectionTypeLoadException re)
                {
                    foreach (Exception le in re.LoaderExceptions)
                    {
                        Error($"    --- ({le.GetType().Name}) {le.Message}");
                        Tracer.Error(le.ToString());
                    }
                }
                if (ex is AggregateException ae)
                {
                    foreach (Exception ie in ae.Flatten().InnerExceptions)
                    {
                        Error($"    --- ({ie.GetType().Name}) {ie.Message}");
                        Tracer.Error(ie.ToString());
                    }
                }
                ex = ex.InnerException;
            }
            // Always true.
            return true;
        }

        [Obsolete("This method is obsolete and will be removed in a future version")]
        public Boolean WriteOpenLine()
        {
            // Both obsolete methods call the same WriteLine, so there is no difference between an
            // open line and a close line.
            return this.WriteLine();
        }

        [Obsolete("This method is obsolete and will be removed in a future version")]
        public Boolean WriteCloseLine()
        {
            return this.WriteLine();
        }
    }
}
