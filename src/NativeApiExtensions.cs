/*
 * Reports whether the Zalbevan process is running: it looks up a process id by process name on
 * Windows and by bundle identifier elsewhere. A null nativeMethods or an id that is not positive
 * counts as not running.
 */
namespace Zalbevan
{
    using System;

    public static class NativeApiExtensions
    {
        public static Boolean IsZalbevanRunning(this INativeMethods nativeMethods)
        {
            var processId = nativeMethods?.GetProcessId(Helpers.IsWindows() ? CommonStrings.ZalbevanProcessName : CommonStrings.ZalbevanBundleIdentifier) ?? -1;
            var isRunning = processId > 0;
            return isRunning;
        }
    }
}
