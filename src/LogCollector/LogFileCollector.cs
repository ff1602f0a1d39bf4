namespace Zalbevan.LogCollector
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Gathers the log files into a new ZIP file on the Desktop.
    /// </summary>
    internal class LogFileCollector
    {
        private const String SystemInformationFileName = "SystemInformation.txt";

        private readonly Form _owner;

        public LogFileCollector(Form owner)
        {
            this._owner = owner;
        }

        /// <summary>
        /// Without folders, takes those that Tracer and PluginLogFile write. Each folder's files go
        /// into a ZIP folder of the same name; only *.log files unless zipAllFiles is set.
        /// Returns the ZIP's path, or null when it cannot be written.
        /// </summary>
        public String CreateZipFile(Boolean collectSystemInformation, Boolean zipAllFiles, IEnumerable<String> logFileFolders)
        {
            var logFileDirectory = Tracer.GetLogFileDirectory();
            // Null falls back to the default folders; an empty list gives a ZIP without log
            // folders.
            logFileFolders = logFileFolders ?? new[] { logFileDirectory, Path.Combine(logFileDirectory, "plugin_logs") };

            // The collection runs on the UI thread.
            this._owner.UseWaitCursor = true;
            try
            {
                // The using block disposes the temporary directory on every exit, also when a copy
                // throws.
                using (var temporaryDirectory = new TemporaryDirectory())
                {
                    foreach (var folder in logFileFolders)
                    {
                        if (Directory.Exists(folder))
                        {
                            // Missing folders are skipped. The ZIP folder takes the last path
                            // part, so two folders with the same last name merge into one.
                            var targetFolder = temporaryDirectory.CreateDirectory(Path.GetFileName(folder));
                            foreach (var filePath in Directory.EnumerateFiles(folder, zipAllFiles ? "*" : "*.log"))
                            {
                                IoHelpers.CopyFile(filePath, Path.Combine(targetFolder, Path.GetFileName(filePath)), true);
                            }
                        }
                    }

                    if (collectSystemInformation)
                    {
                        temporaryDirectory.WriteAllText(SystemInformationFileName, GetSystemInformation());
                    }

                    var desktopDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    IoHelpers.EnsureDirectoryExists(desktopDirectory);
                    // The name carries Tracer's date-time text, so two collections get separate
                    // files unless that text is equal.
                    var zipFilePath = Path.Combine(desktopDirectory, $"Zalbevan_Logs_{Tracer.GetDateTime()}.zip");
                    // The ZIP is built before the temporary directory is disposed; a failed zip
                    // returns null.
                    return ZipHelpers.ZipDirectory(zipFilePath, temporaryDirectory.DirectoryPath, false) ? zipFilePath : null;
                }
            }
            finally
            {
                // This is reset even when copying throws, so the owner does not keep the wait
                // cursor.
                this._owner.UseWaitCursor = false;
            }
        }

        /// <summary>
        /// One labeled line per fact and one per screen; the labels are padded so the values line
        /// up.
        /// </summary>
        private static String GetSystemInformation()
        {
            var text = new StringBuilder();
            text.AppendLine($"Date:       {DateTime.Now:u}");
            text.AppendLine($"OS:         {Environment.OSVersion} / {RuntimeInformation.OSDescription} / {RuntimeInformation.OSArchitecture}");
            text.AppendLine($"Process:    {Helpers.ProcessBitness} bit / {RuntimeInformation.ProcessArchitecture} / '{Helpers.ProcessDotNetVersion()}'");
            text.AppendLine($".NET:       {Helpers.RuntimeDotNetVersion()} / {RuntimeInformation.FrameworkDescription}");
            text.AppendLine($"Processors: {Environment.ProcessorCount}");
            text.AppendLine($"Culture:    {System.Globalization.CultureInfo.CurrentCulture.Name} / {System.Globalization.CultureInfo.CurrentUICulture.Name}");
            foreach (var screen in Screen.AllScreens)
            {
                text.AppendLine($"Screen:     {screen.DeviceName} {screen.Bounds.Width}x{screen.Bounds.Height}{(screen.Primary ? " primary" : "")}");
            }

            return text.ToString();
        }
    }
}
