/*
 * Provides process-wide diagnostic output to two independent sinks: System.Diagnostics.Trace
 * listeners when tracing is on, and an appended log file under LocalApplicationData\Zalbevan\Logs
 * when file logging is on. The static constructor reads both switches once from marker files or
 * command-line arguments, and EnableTracing and EnableLogFile can change them later. Public level
 * methods check the switches and pass through a TraceCommon overload that expands exceptions and
 * stack frames. TraceInternal then prefixes each line with time, thread and level, and WriteLine
 * sends it to whichever sinks are on. Appends to the log file and changes to its name share one
 * lock.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Concurrent;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;

    public static class Tracer
    {
        /// <summary>
        /// Makes WriteLine send lines to System.Diagnostics.Trace; set by EnableTracing and
        /// overwritten on every EnableLogFileIfRequired call.
        /// </summary>
        private static bool _enableTracing = false;

        /// <summary>
        /// Matters only while tracing is on and the log file is off; with the log file on, verbose
        /// output is written regardless of this flag.
        /// </summary>
        private static bool _enableVerbose = false;

        /// <summary>
        /// Set true only by EnableLogFile, and only when a log file name was created; WriteLine
        /// checks it before touching _logFileName.
        /// </summary>
        private static bool _enableLogging = false;

        /// <summary>
        /// Full path of the current log file, or null when there is none; assigned and read for
        /// appending only under _loggingLock.
        /// </summary>
        private static string _logFileName = null;

        /// <summary>
        /// Serializes appends in WriteLine against EnableLogFile replacing or clearing
        /// _logFileName, so an append never runs while the name is being switched.
        /// </summary>
        private static readonly Object _loggingLock = new Object();

        /// <summary>
        /// Marker that turns on the log file, either as a file in the Zalbevan folder or as the
        /// argument -enablelogs.
        /// </summary>
        public const string EnableLogsFileName = "enablelogs";

        /// <summary>
        /// Runs before first use of any member, so marker files and arguments are read once per
        /// process; exceptions are swallowed so a type initializer failure cannot make every later
        /// Tracer call throw.
        /// </summary>
        static Tracer()
        {
            try
            {
                EnableLogFileIfRequired();
            }
            catch
            {
                // nop
            }
        }

        public static bool IsTracingEnabled() => _enableTracing;

        public static bool IsLogFileEnabled() => _enableLogging;

        public static bool IsEnabled() => IsTracingEnabled() || IsLogFileEnabled();

        /// <summary>
        /// Example: tracing on and verbose off gives false; log file on gives true even with
        /// tracing and verbose both off.
        /// </summary>
        public static bool IsVerboseEnabled() => (IsTracingEnabled() && _enableVerbose) || IsLogFileEnabled();

        /// <summary>
        /// The enablewslogs marker file or -enablewslogs argument turns this on even when all other
        /// output is off.
        /// </summary>
        public static bool IsWebSocketLoggingEnabled() => IsLogFileEnabled() || IsVerboseEnabled() || IsEnabledInFileOrArgs("enablewslogs");

        /// <summary>
        /// Each level method returns early when output is off, so a disabled call costs only the
        /// check; the Verbose overloads use the stricter IsVerboseEnabled test.
        /// </summary>
        public static void Verbose(string message)
        {
            if (!IsVerboseEnabled())
            {
                return;
            }

            TraceCommon(message, TraceType.Verbose);
        }

        /// <summary>
        /// Message-first overloads route to the detailed form that also prints call stacks;
        /// exception-first overloads print only the exception chain.
        /// </summary>
        public static void Verbose(string message, Exception ex)
        {
            if (!IsVerboseEnabled())
            {
                return;
            }

            TraceCommon(message, ex, TraceType.Verbose);
        }

        public static void Verbose(Exception ex, string message)
        {
            if (!IsVerboseEnabled())
            {
                return;
            }

            TraceCommon(ex, message, TraceType.Verbose);
        }

        /// <summary>
        /// Trace("x") binds here rather than to the optional-parameter overload below, because C#
        /// prefers a candidate with no omitted optional arguments, so this call stays gated.
        /// </summary>
        public static void Trace(string message)
        {
            if (!IsEnabled())
            {
                return;
            }

            TraceCommon(message, TraceType.Trace);
        }

        /// <summary>
        /// Likewise Trace(message, ex) binds here and logs at Trace level, not at the Error default
        /// of the three-argument overload.
        /// </summary>
        public static void Trace(string message, Exception ex)
        {
            if (!IsEnabled())
            {
                return;
            }

            TraceCommon(message, ex, TraceType.Trace);
        }

        public static void Trace(Exception ex, string message)
        {
            if (!IsEnabled())
            {
                return;
            }

            TraceCommon(ex, message, TraceType.Trace);
        }

        public static void Warning(string message)
        {
            if (!IsEnabled())
            {
                return;
            }

            TraceCommon(message, TraceType.Warning);
        }

        public static void Warning(string message, Exception ex)
        {
            if (!IsEnabled())
            {
                return;
            }

            TraceCommon(message, ex, TraceType.Warning);
        }

        public static void Warning(Exception ex, string message)
        {
            if (!IsEnabled())
            {
                return;
            }

            TraceCommon(ex, message, TraceType.Warning);
        }

        public static void Error(string message)
        {
            if (!IsEnabled())
            {
                return;
            }

            TraceCommon(message, TraceType.Error);
        }

        public static void Error(string message, Exception ex)
        {
            if (!IsEnabled())
            {
                return;
            }

            TraceCommon(message, ex, TraceType.Error);
        }

        public static void Error(Exception ex, string message)
        {
            if (!IsEnabled())
            {
                return;
            }

            TraceCommon(ex, message, TraceType.Error);
        }

        public static void Fatal(string message)
        {
            if (!IsEnabled())
            {
                return;
            }

            TraceCommon(message, TraceType.Fatal);
        }

        public static void Fatal(string message, Exception ex)
        {
            if (!IsEnabled())
            {
                return;
            }

            TraceCommon(message, ex, TraceType.Fatal);
        }

        public static void Fatal(Exception ex, string message)
        {
            if (!IsEnabled())
            {
                return;
            }

            TraceCommon(ex, message, TraceType.Fatal);
        }

        /// <summary>
        /// Maps a System.Diagnostics.TraceLevel onto TraceType; Off and any unmapped value fall
        /// back to Verbose. No enabled check is made here, so WriteLine alone decides whether
        /// anything is written.
        /// </summary>
        public static void Trace(TraceLevel traceLevel, string message, Exception ex)
        {
            var traceType = TraceType.Verbose;

            switch (traceLevel)
            {
                case TraceLevel.Error:
                    traceType = TraceType.Error;
                    break;
                case TraceLevel.Warning:
                    traceType = TraceType.Warning;
                    break;
                case TraceLevel.Info:
                    traceType = TraceType.Trace;
                    break;
                case TraceLevel.Off:
                case TraceLevel.Verbose:
                    traceType = TraceType.Verbose;
                    break;
                default:
                    break;
            }

            // A non-null exception uses the chain-only form, without stack frames.
            if (ex == null)
            {
                TraceCommon(message, traceType);
            }
            else
            {
                TraceCommon(ex, message, traceType);
            }
        }

        /// <summary>
        /// Unlike the level methods, this overload and the next do no enabled check: the line is
        /// still formatted, and WriteLine drops it when both sinks are off.
        /// </summary>
        public static void Trace(string message, TraceType traceType = TraceType.Trace)
        {
            TraceCommon(message, traceType);
        }

        public static void Trace(string message, Exception ex, TraceType traceType = TraceType.Error)
        {
            TraceCommon(message, ex, traceType);
        }

        private static void TraceCommon(string message, TraceType traceType)
        {
            TraceInternal(traceType, message, 0);
        }

        /// <summary>
        /// Writes the message, then one block per exception in the InnerException chain, outermost
        /// first, with no stack frames.
        /// </summary>
        private static void TraceCommon(Exception ex, string message, TraceType traceType)
        {
            TraceInternal(traceType, message, 0);

            for (; ex != null; ex = ex.InnerException)
            {
                TraceException(ex, traceType);
            }
        }

        /// <summary>
        /// Detailed form: a summary of the whole chain, then for each exception its details, its
        /// own stack and the current stack.
        /// </summary>
        private static void TraceCommon(string message, Exception ex, TraceType traceType)
        {
            if (ex == null)
            {
                TraceInternal(traceType, message, 0);

                return;
            }

            // Everything below is wrapped so a failure while formatting never escapes into the
            // caller's error handling.
            try
            {
                var messageTemp = "";
                var exTop = ex;
                // Header line; e.g. message "save" with an IOException wrapping a Win32Exception
                // gives this header, then two indented summary lines, outermost first.
                TraceInternal(traceType, "Exception caught: " + message + messageTemp, 0);
                for (; ex != null; ex = ex.InnerException)
                {
                    TraceInternal(traceType, "    (" + ex.GetType().Name + ") " + ex.Message, 0);
                }

                TraceInternal(traceType, "Exception details:", 0);
                // Second walk of the chain, restarted from the outermost exception kept in exTop.
                for (ex = exTop; ex != null; ex = ex.InnerException)
                {
                    TraceException(ex, traceType);

                    // A stack walk failure for one exception is swallowed so the remaining
                    // exceptions in the chain are still printed.
                    try
                    {
                        // Prints one line per frame as type.method(parameters), followed by
                        // file(line) when symbols give a line number.
                        void TraceFrames(StackFrame[] stackFrames)
                        {
                            if (stackFrames == null)
                            {
                                TraceInternal(traceType, "        No stack frame", 1);
                            }
                            else
                            {
                                foreach (var stackFrame in stackFrames)
                                {
                                    var method = stackFrame.GetMethod();
                                    var methodName = GetMethodName(method);
                                    var methodLocation = GetMethodLocation(stackFrame);

                                    // Shortens paths to start at the src folder:
                                    // C:\w\app\src\A.cs(12) becomes src\A.cs(12). No match, or a
                                    // match at position 0, leaves the path unchanged.
                                    var index = methodLocation.IndexOfNoCase("\\src\\");
                                    if (index > 0)
                                    {
                                        methodLocation = methodLocation.Substring(index + 1);
                                    }

                                    if (!string.IsNullOrEmpty(methodLocation))
                                    {
                                        methodLocation = " - " + methodLocation;
                                    }

                                    TraceInternal(traceType, "        " + methodName + methodLocation, 1);
                                }
                            }
                        }

                        TraceInternal(traceType, "    Call stack:", 0); // redundant: ex.StackTrace
                        // Frames of the exception itself, with file and line information requested
                        // by the true argument.
                        TraceFrames((new StackTrace(ex, true)).GetFrames());
                        TraceInternal(traceType, "        ----------", 0); // actual stack
                        // Frames of the current call, skipping one frame so TraceCommon itself is
                        // not listed; this block repeats for every exception in the chain.
                        TraceFrames((new StackTrace(1, true)).GetFrames());
                    }
                    catch
                    {
                        // nop, do not throw exception out
                    }
                }
            }
            catch
            {
                // nop, do not throw exception out
            }
        }

        /// <summary>
        /// Writes one line for an exception; a Win32Exception adds its native code in decimal and
        /// ErrorCode as eight hex digits, e.g. an ErrorCode of -1 prints as 0xFFFFFFFF.
        /// </summary>
        private static void TraceException(Exception ex, TraceType traceType)
        {
            if (ex is Win32Exception nex)
            {
                TraceInternal(traceType, $"    ({ex.GetType().Name}) error {nex.NativeErrorCode} or 0x{nex.ErrorCode:X8} '{nex.Message}'", 1);
            }
            else
            {
                TraceInternal(traceType, "    (" + ex.GetType().Name + ") " + ex.Message, 1);
            }

            // Type-load failures also list each loader exception, one indent level deeper.
            if (ex is ReflectionTypeLoadException rex)
            {
                foreach (var lex in rex.LoaderExceptions)
                {
                    TraceInternal(traceType, "        (" + lex.GetType().Name + ") " + lex.Message, 1);
                }
            }
            // Flatten unwraps nested AggregateExceptions, so every leaf inner exception gets its
            // own line.
            if (ex is AggregateException aex)
            {
                foreach (var lex in aex.Flatten().InnerExceptions)
                {
                    TraceInternal(traceType, "        (" + lex.GetType().Name + ") " + lex.Message, 1);
                }
            }
        }

        /// <summary>
        /// Every label is five characters wide so the level column lines up; an unknown value gives
        /// five spaces.
        /// </summary>
        public static string GetTraceTypeString(TraceType traceType)
        {
            var traceTypeStr = "     ";
            switch (traceType)
            {
                case TraceType.Verbose:
                    traceTypeStr = "VERB ";
                    break;
                case TraceType.Trace:
                    traceTypeStr = "INFO ";
                    break;
                case TraceType.Warning:
                    traceTypeStr = "WARN ";
                    break;
                case TraceType.Error:
                    traceTypeStr = "ERROR";
                    break;
                case TraceType.Fatal:
                    traceTypeStr = "FATAL";
                    break;
                default:
                    break;
            }

            return traceTypeStr;
        }

        private static void TraceInternal(TraceType traceType, string message, int extraFramesToSkip = 0)
        {
            string traceTypeStr = GetTraceTypeString(traceType);
            // Example line: "<timestamp> |   7 | WARN  | text", with the thread id right-aligned
            // in three columns.
            message = $"{Tracer.GetDateTime()} | {Thread.CurrentThread.ManagedThreadId,3:###} | {traceTypeStr} | {message}";

            WriteLine(message);
        }

        /// <summary>
        /// Public so callers can write preformatted lines; each sink is checked separately, so
        /// tracing and file logging work independently of each other.
        /// </summary>
        public static void WriteLine(string message)
        {
            // do not add timestamp here!
            if (IsTracingEnabled())
            {
                System.Diagnostics.Trace.WriteLine(message);
            }

            if (IsLogFileEnabled())
            {
                try
                {
                    // The line break is added here because AppendAllText adds none.
                    message += "\r\n";
                    lock (_loggingLock)
                    {
                        // Checked again under the lock because EnableLogFile may have cleared the
                        // name after the IsLogFileEnabled check above.
                        if (_logFileName != null)
                        {
                            File.AppendAllText(_logFileName, message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure goes only to Diagnostics trace and is never rethrown, so logging
                    // cannot break the caller.
                    System.Diagnostics.Trace.WriteLine("Cannot write to log: '" + ex.Message + "'");
                }
            }
        }

        /// <summary>
        /// Turning tracing on writes the environment block from TraceInfo; turning it off writes
        /// nothing.
        /// </summary>
        public static void EnableTracing(bool enableTracing)
        {
            _enableTracing = enableTracing;
            if (_enableTracing)
            {
                TraceInfo();
            }
        }

        public static void EnableLogFileIfRequired(bool forceEnableTracing = false)
        {
            // Assigns rather than ORs, so a call with no marker, no argument and force false turns
            // tracing off even after an earlier EnableTracing(true).
            _enableTracing = forceEnableTracing || IsEnabledInFileOrArgs("enabletraces");
            if (IsEnabledInFileOrArgs(EnableLogsFileName))
            {
                EnableLogFile(true);
            }

            // Verbose is re-read only when some output is on; otherwise the earlier value stays.
            if (_enableTracing || _enableLogging)
            {
                _enableVerbose = IsEnabledInFileOrArgs("enableverbose");
                TraceInfo();
            }
        }

        private static bool IsEnabledInFileOrArgs(string option)
        {
            return IsEnabledInFile(option) || IsEnabledInArgs(option);
        }

        /// <summary>
        /// Also returns true for the matching command-line argument. Example: option enablelogs is
        /// on if LocalApplicationData\Zalbevan\enablelogs exists or -enablelogs was passed.
        /// </summary>
        public static bool IsEnabledInFile(string option)
        {
            var configFileName = GetEnableFilePath(option);
            var enable = File.Exists(configFileName) || IsEnabledInArgs(option);
            return enable;
        }

        public static string GetEnableFilePath(string option)
        {
            // A marker file named after the option under LocalApplicationData\Zalbevan; only its
            // existence matters, its content is never read.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalbevan", option);
        }

        public static bool IsEnabledInArgs(string option)
        {
            // Compares the GetEnableArg form against every command-line entry, including the
            // program path that GetCommandLineArgs puts first.
            return Environment.GetCommandLineArgs().ContainsNoCase(GetEnableArg(option));
        }

        public static string GetEnableArg(string option)
        {
            return "-" + option;
        }

        public static string GetLogFileDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalbevan", "Logs");
        }

        /// <summary>
        /// Deletes only the files directly in the log folder, not subfolders; a file that cannot be
        /// deleted is reported as a warning and the loop moves on.
        /// </summary>
        public static void ClearLogDirectory()
        {
            try
            {
                var dirPath = Tracer.GetLogFileDirectory();
                if (Directory.Exists(dirPath))
                {
                    var di = new DirectoryInfo(dirPath);
                    if (di.Exists)
                    {
                        foreach (var fi in di.EnumerateFiles())
                        {
                            try
                            {
                                fi.Delete();
                            }
                            catch (Exception ex)
                            {
                                Warning(ex, "Cannot delete file '" + fi.FullName + "'");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Warning(ex, "Cannot clean log directory");
            }
        }

        /// <summary>
        /// Enabling creates a new file on every call, named by timestamp and entry assembly, e.g.
        /// &lt;timestamp&gt;_MyApp.log; disabling keeps the old file and only forgets its name.
        /// </summary>
        public static void EnableLogFile(bool enable)
        {
            try
            {
                // Written before the flags change, so it reaches only the sinks that are already
                // on.
                Trace((enable ? "Enable" : "Disable") + " log file");
                if (enable)
                {
                    var logDirPath = GetLogFileDirectory();
                    lock (_loggingLock)
                    {
                        // If GetEntryAssembly returns null, as it can in some hosts, the resulting
                        // exception is caught below and logging stays off.
                        var appName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
                        _logFileName = Path.Combine(logDirPath, Tracer.GetDateTime() + "_" + appName + ".log");
                        // On failure the name is cleared, which keeps _enableLogging false below.
                        if (!IoHelpers.CreateEmptyFile(_logFileName))
                        {
                            Tracer.Trace("Cannot create log file");
                            _logFileName = null;
                        }
                    }

                    // Set after the name is assigned, so WriteLine never sees logging on without a
                    // file; "Logging started" then goes into the new file when one exists.
                    _enableLogging = enable && !string.IsNullOrEmpty(_logFileName);
                    Tracer.Trace("Logging started");
                    TraceInfo();
                }
                else
                {
                    // Written before the flag is cleared, so the stop notice still lands in the
                    // file.
                    Tracer.Trace("Logging stopped");
                    _enableLogging = false;
                    lock (_loggingLock)
                    {
                        _logFileName = null;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Cannot enable log file: '" + ex.Message + "'");
            }
        }

        /// <summary>
        /// Writes an environment block through Trace, so it appears only while tracing or the log
        /// file is on.
        /// </summary>
        private static void TraceInfo()
        {
            // Prints location, assembly version and file version, then the signer certificate of
            // the first module when one exists.
            void PrintAssemblyInfo(string type, Assembly assembly)
            {
                if (null == assembly)
                {
                    Trace(type + " : null");
                    return;
                }

                var assemblyVersion = assembly.GetName().Version.ToString();
                var fileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;

                Trace($"{type}:       '{assembly.Location}' ('{assemblyVersion}' / '{fileVersion}')");

                try
                {
                    var modules = assembly.GetModules();
                    if (modules.Length > 0)
                    {
                        var cert = modules[0].GetSignerCertificate();

                        if (cert != null)
                        {
                            Trace($"            '{cert.Subject}' / '{cert.GetExpirationDateString()}' / '{cert.Issuer}'");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace(ex, "Cannot get certificate");
                }
            }

            try
            {
                // Core library, entry assembly and executing assembly; a null entry assembly is
                // printed as null instead of failing.
                PrintAssemblyInfo("syst", typeof(string).Assembly);
                PrintAssemblyInfo("main", Assembly.GetEntryAssembly());
                PrintAssemblyInfo("exec", Assembly.GetExecutingAssembly());

                Trace($"args:       '{Environment.CommandLine}'");
                Trace($"Process ID: {Process.GetCurrentProcess()?.Id ?? -1}");
                Trace($"OS:         '{Environment.OSVersion}'");
                Trace($"OS:         '{RuntimeInformation.OSDescription}'");
                Trace($"OS:         " + (Environment.Is64BitOperatingSystem ? "64 bit" : "32 bit"));
                Trace($"OS:         '{RuntimeInformation.OSArchitecture}'");
                Trace($"Process:    {Zalbevan.Helpers.ProcessBitness} bit / {(Environment.Is64BitProcess ? "64 bit" : "32 bit")}");
                Trace($"Process:    '{RuntimeInformation.ProcessArchitecture}'");
                Trace($"Process:    '{Helpers.ProcessDotNetVersion()}'");
                Trace($".NET:       '{Helpers.RuntimeDotNetVersion()}'");
                Trace($"CLR:        '{Environment.Version}'");
                Trace($"CLR:        '{RuntimeInformation.FrameworkDescription}'");
                Trace($"User:       '{Environment.UserName}'");
                Trace($"Build:      '" + (Helpers.IsDebugBuild() ? "Debug" : "Release") + "'");
                Trace($"Debugger:   '{Helpers.IsDebuggerAttached()}'");
            }
            catch
            {
                // nop
            }
        }

        public static string GetDateTime()
        {
            // Hyphens instead of colons keep the value usable in file names, as EnableLogFile
            // relies on; local time with four fractional-second digits.
            return DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss-ffff", StringExtensions.CultureInfo);
        }

        /// <summary>
        /// Builds Namespace.Type.Method(params) from reflection, joining each parameter's string
        /// form with commas; &lt;None&gt; appears when the method has no declaring type.
        /// </summary>
        private static string GetMethodName(MethodBase method)
        {
            if (method != null) // not reliable in strong optimization
            {
                string parameters = "";
                foreach (var parameter in method.GetParameters())
                {
                    if (!string.IsNullOrEmpty(parameters))
                    {
                        parameters += ", ";
                    }

                    parameters += string.Format("{0}", parameter);
                }

                return (method.DeclaringType?.FullName ?? "<None>") + "." + method.Name + "(" + parameters + ")";
            }
            else
            {
                return "Method name is not found!";
            }
        }

        /// <summary>
        /// Returns file(line) only when the frame has a positive line number, which needs symbol
        /// information; otherwise an empty string, so no suffix is added.
        /// </summary>
        private static string GetMethodLocation(StackFrame stackFrame)
        {
            var methodLocation = "";

            try
            {
                var lineNumber = stackFrame?.GetFileLineNumber();
                if (lineNumber > 0)
                {
                    methodLocation = $"{stackFrame.GetFileName()}({lineNumber})";
                }
            }
            catch
            {
                // ignore
            }

            return methodLocation;
        }

        /// <summary>
        /// Logs at Error, then builds T from args via Activator, e.g.
        /// ThrowIf&lt;ArgumentException&gt;(n &lt; 0, "n") calls the ArgumentException(string)
        /// constructor; with no matching constructor, Activator throws its own exception instead.
        /// </summary>
        public static void ThrowIf<T>(bool conditionToThrow, params object[] args)
            where T : Exception
        {
            if (conditionToThrow)
            {
                Error("Throwing exception");
                throw Activator.CreateInstance(typeof(T), args) as T;
            }
        }

        public static void ThrowIf(bool conditionToThrow, params object[] args)
        {
            ThrowIf<Exception>(conditionToThrow, args);
        }

        /// <summary>
        /// A null value throws a plain Exception built from args; ThrowIfNull(x, "x missing") uses
        /// Exception(string).
        /// </summary>
        public static void ThrowIfNull(object objectToTest, params object[] args)
        {
            ThrowIf(objectToTest == null, args);
        }
    }
}
