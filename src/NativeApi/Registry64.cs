namespace Zalbevan
{
    using System;

    using Microsoft.Win32;

    /// <summary>
    /// Registry access through the 64-bit view, so a 32-bit process reads and writes the same
    /// keys as the 64-bit programs.
    /// </summary>
    public static class Registry64
    {
        /// <summary>
        /// False when the key or the value does not exist, or cannot be read.
        /// </summary>
        public static Boolean TryReadValue(Registry64Hive hive, String keyPath, String valueName, out Object value)
        {
            value = null;
            try
            {
                using (var baseKey = OpenBaseKey(hive))
                using (var key = baseKey.OpenSubKey(keyPath))
                {
                    value = key?.GetValue(valueName);
                    return value != null;
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"Cannot read registry value '{keyPath}\\{valueName}'");
                return false;
            }
        }

        /// <summary>
        /// Creates the key when it is missing.
        /// </summary>
        public static Boolean WriteValue(Registry64Hive hive, String keyPath, String valueName, String value)
        {
            try
            {
                using (var baseKey = OpenBaseKey(hive))
                using (var key = baseKey.CreateSubKey(keyPath))
                {
                    key.SetValue(valueName, value);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Cannot write registry value '{keyPath}\\{valueName}'");
                return false;
            }
        }

        public static Boolean DeleteValue(Registry64Hive hive, String keyPath, String valueName)
        {
            try
            {
                using (var baseKey = OpenBaseKey(hive))
                using (var key = baseKey.OpenSubKey(keyPath, writable: true))
                {
                    key?.DeleteValue(valueName, throwOnMissingValue: false);
                    return key != null;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Cannot delete registry value '{keyPath}\\{valueName}'");
                return false;
            }
        }

        private static RegistryKey OpenBaseKey(Registry64Hive hive)
            => RegistryKey.OpenBaseKey(hive == Registry64Hive.LocalMachine ? RegistryHive.LocalMachine : RegistryHive.CurrentUser, RegistryView.Registry64);
    }
}
