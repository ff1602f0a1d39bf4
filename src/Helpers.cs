namespace Zalbevan
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Versioning;
    using System.Threading;
    using System.Threading.Tasks;

    public static class Helpers
    {
        public static Boolean IsWindows() => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// The program runs only on Windows and macOS, so every other system takes the macOS side.
        /// </summary>
        public static Boolean IsMacintosh() => !IsWindows();

        public static ZalbevanOperatingSystem GetOperatingSystem() => IsWindows() ? ZalbevanOperatingSystem.Win : ZalbevanOperatingSystem.Mac;

#if INTERNAL
        public static Boolean IsInternalVersion => true;
#else
        public static Boolean IsInternalVersion => false;
#endif

        public static Int32 ProcessBitness => IntPtr.Size * 8;

        /// <summary>
        /// The framework the entry assembly was built for, e.g. ".NETFramework,Version=v4.8".
        /// </summary>
        public static String ProcessDotNetVersion()
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return assembly.GetCustomAttribute<TargetFrameworkAttribute>()?.FrameworkName ?? "";
        }

        /// <summary>
        /// The file version of the runtime's core library, which tells the installed release.
        /// </summary>
        public static String RuntimeDotNetVersion() => typeof(Object).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version ?? "";

        public static Boolean IsDebugBuild()
        {
#if DEBUG
            return true;
#else
            return false;
#endif
        }

        public static Boolean IsDebuggerAttached() => Debugger.IsAttached;

        public static void BreakInDebug()
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        /// <summary>
        /// The same folder under LocalApplicationData that holds the Tracer's switch files and logs.
        /// </summary>
        public static String GetZalbevanDataDirectory() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalbevan");

        public static String GetZalbevanBinaryDirectory() => Path.GetDirectoryName(typeof(Helpers).Assembly.Location);

        public static String NewGuid() => Guid.NewGuid().ToString("N");

        public static Task StartNewTask(Action action) => StartNewTask(action, TaskCreationOptions.None);

        public static Task StartNewTask(Action action, TaskCreationOptions creationOptions) => Task.Factory.StartNew(action, CancellationToken.None, creationOptions, TaskScheduler.Default);

        public static Boolean StartProcess(String fileName, String arguments, Boolean waitForExit)
        {
            try
            {
                using (var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }))
                {
                    if (waitForExit)
                    {
                        process?.WaitForExit();
                    }

                    return process != null;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Cannot start process '{fileName}' with arguments '{arguments}'");
                return false;
            }
        }

        /// <summary>
        /// Raises the event on a thread-pool thread; an exception in a handler is logged, not thrown.
        /// </summary>
        public static void BeginInvoke<T>(this EventHandler<T> handler, Object sender, T e)
        {
            if (handler != null)
            {
                StartNewTask(() => TryExecuteAction(() => handler(sender, e)));
            }
        }

        /// <summary>
        /// False when the function throws, returns false or does not finish in time.
        /// </summary>
        public static Boolean TryExecuteBooleanFunc(Func<Boolean> func, Int32 timeoutMilliseconds) => TryExecuteFunc(func, timeoutMilliseconds, out var result) && result;

        /// <summary>
        /// Runs the function on its own task; a late call keeps running but its result is dropped.
        /// </summary>
        public static Boolean TryExecuteFunc<T>(Func<T> func, Int32 timeoutMilliseconds, out T result)
        {
            result = default(T);
            var task = Task.Run(() => func());
            try
            {
                if (!task.Wait(timeoutMilliseconds))
                {
                    Tracer.Error($"Function '{func.Method.Name}' timed out after {timeoutMilliseconds:N0} ms");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Function '{func.Method.Name}' failed");
                return false;
            }

            result = task.Result;
            return true;
        }

        public static Boolean TryExecuteSafe<T>(Func<T> func, out T result)
        {
            try
            {
                result = func();
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Function '{func.Method.Name}' failed");
                result = default(T);
                return false;
            }
        }

        public static Boolean TryExecuteAction(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Action '{action.Method.Name}' failed");
                return false;
            }
        }
    }
}
