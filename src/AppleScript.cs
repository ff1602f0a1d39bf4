/*
 * Runs AppleScript on macOS through a native library, either from source text or from a script
 * file, and can call a named handler with string arguments. Every public overload ends in
 * TryRunInternal. It converts the source, the handler name and the arguments to Objective-C
 * objects, calls one of two native entry points and decodes the returned length. Failures are
 * logged through Tracer and reported as false instead of thrown. The script's output or error text
 * comes back through the out parameter.
 */
namespace Zalbevan
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;

    public static class AppleScript
    {
        /// <summary>
        /// Capacity of the buffer the native call writes the script's return or error text into. It
        /// is also passed to the native call as the buffer length.
        /// </summary>
        private const Int32 ScriptReturnMaxLength = 1024;
        private const String AppleScriptLibrary = "libAppleScriptEvent.dylib";

        [DllImport(AppleScriptLibrary, CharSet = CharSet.Auto)]
        private static extern Int32 ExecuteScriptFromString(IntPtr scriptString, IntPtr functionName, IntPtr scriptArguments, StringBuilder scriptReturn, Int32 scriptReturnLength, Boolean debug);

        [DllImport(AppleScriptLibrary, CharSet = CharSet.Auto)]
        private static extern Int32 ExecuteScriptFromFile(IntPtr path, IntPtr functionName, IntPtr scriptArguments, StringBuilder scriptReturn, Int32 scriptReturnLength, Boolean debug);

        public static Boolean TryRun(String scriptString)
        {
            return TryRun(scriptString, out String _);
        }

        public static Boolean TryRun(String scriptString, out String scriptResult)
        {
            return TryRun(scriptString, null, null, out scriptResult);
        }

        public static Boolean TryRun(String scriptString, String scriptFunction, String[] scriptArguments, out String scriptResult)
        {
            return TryRunInternal(scriptString, scriptFunction, scriptArguments, out scriptResult, false);
        }

        public static Boolean TryRunFromFile(String scriptPath)
        {
            return TryRunFromFile(scriptPath, out String _);
        }

        public static Boolean TryRunFromFile(String scriptPath, out String scriptResult)
        {
            return TryRunFromFile(scriptPath, null, null, out scriptResult);
        }

        public static Boolean TryRunFromFile(String scriptPath, String scriptFunction, String[] scriptArguments, out String scriptResult)
        {
            scriptResult = String.Empty;

            // A null path makes StartsWith throw, so the catch below turns it into a logged
            // warning and a false result.
            try
            {
                // A leading '~' is replaced with the folder that SpecialFolder.Personal resolves
                // to. For example, "~/Scripts/a.scpt" drops the '~' and the leading '/', and
                // "Scripts/a.scpt" is then combined with that folder.
                if (scriptPath.StartsWith('~'))
                {
                    scriptPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), scriptPath.Substring(1).TrimStart('/'));
                }

                if (!File.Exists(scriptPath))
                {
                    Tracer.Warning($"Couldn't find AppleScript file at '{scriptPath}'");
                    return false;
                }
            }
            catch (Exception e)
            {
                Tracer.Warning($"Executing AppleScript threw an exception, invalid path at '{scriptPath}'", e);
                return false;
            }

            // For files, the resolved path is passed as the source, not the script text, and
            // runFromFile selects the file entry point.
            return TryRunInternal(scriptPath, scriptFunction, scriptArguments, out scriptResult, true);
        }

        private static Boolean TryRunInternal(String scriptSource, String scriptFunction, String[] scriptArguments, out String scriptResult, Boolean runFromFile)
        {
            scriptResult = String.Empty;

            try
            {
                // Only the source must convert. The results for the handler name and the arguments
                // are ignored, so whatever pointer the helpers produce is passed on; a null
                // argument array yields a zero pointer.
                if (!NativeMacHelpers.TryGetNSString(scriptSource, out var ptrSource))
                {
                    Tracer.Warning($"Failed to run AppleScript: could not convert scriptSource '{scriptSource}' to NSString");
                    return false;
                }

                _ = NativeMacHelpers.TryGetNSString(scriptFunction, out var ptrFunction);
                _ = NativeMacHelpers.TryGetNSArray(scriptArguments, out var ptrArguments);

                var returnBuilder = new StringBuilder(ScriptReturnMaxLength);
                // Debugger.IsAttached is forwarded as the native debug flag.
                var result = runFromFile ? ExecuteScriptFromFile(ptrSource, ptrFunction, ptrArguments, returnBuilder, returnBuilder.Capacity, Debugger.IsAttached) : ExecuteScriptFromString(ptrSource, ptrFunction, ptrArguments, returnBuilder, returnBuilder.Capacity, Debugger.IsAttached);

                // The native return value encodes both the outcome and the text length. A value of
                // zero or more is the length of a successful result. A negative value n means an
                // error message of |n|-1 characters. For example, 12 reads 12 characters, -6 reads
                // 5 characters and fails, and -1 gives an empty error text.
                scriptResult = returnBuilder.ToString(0, result >= 0 ? result : Math.Abs(result) - 1);
                if (result < 0)
                {
                    Tracer.Warning($"AppleScript encountered an error during execution: '{scriptResult}'");
                    return false;
                }

                Tracer.Trace($"AppleScript successfully ran from file, with result: '{scriptResult}'");
                return true;
            }
            catch (Exception e)
            {
                Tracer.Warning("Failed to execute AppleScript", e);
                return false;
            }
        }
    }
}
