/*
 * Turns automatic start of the service executable at user logon on or off, using the current
 * user's Run registry key. A non-empty string value under its name counts as enabled.
 */
namespace Zalbevan
{
    using System;
    using System.IO;

    public class NativeService : INativeService
    {
        private const string RegistryAutoStartupPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string RegistryAutoStartupName = "Zalbevan2";

        // Startup

        public Boolean IsServiceAutoStartupEnabled()
            => Registry64.TryReadValue(Registry64Hive.CurrentUser, RegistryAutoStartupPath, RegistryAutoStartupName, out var value)
                ? (value as String)?.Length > 0
                : false;

        /// <summary>
        /// Enabling writes the quoted path of Zalbevan2.exe in the binary directory plus -noui, but
        /// only if that file exists. Disabling deletes the value. Each branch checks the current
        /// state first, so repeated calls change nothing, and the last trace reports the state read
        /// back.
        /// </summary>
        public void EnableServiceAutoStartup(Boolean enable)
        {
            Tracer.Trace($"EnableServiceAutoStartup({enable})");
            if (enable)
            {
                if (this.IsServiceAutoStartupEnabled())
                {
                    Tracer.Trace($"Already enabled");
                }
                else
                {
                    var binPath = Path.Combine(Helpers.GetZalbevanBinaryDirectory(), "Zalbevan2.exe");
                    if (File.Exists(binPath))
                    {
                        Registry64.WriteValue(Registry64Hive.CurrentUser, RegistryAutoStartupPath, RegistryAutoStartupName, $"\"{binPath}\" -noui");
                    }
                    else
                    {
                        Tracer.Error($"Zalbevan service not found: '{binPath}'");
                    }
                }
            }
            else
            {
                if (this.IsServiceAutoStartupEnabled())
                {
                    Registry64.DeleteValue(Registry64Hive.CurrentUser, RegistryAutoStartupPath, RegistryAutoStartupName);
                }
                else
                {
                    Tracer.Trace($"Already disabled");
                }
            }
            Tracer.Trace($"EnableServiceAutoStartup={this.IsServiceAutoStartupEnabled()}");
        }
    }
}
