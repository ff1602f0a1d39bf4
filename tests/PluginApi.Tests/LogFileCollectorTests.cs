namespace Zalbevan.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Zalbevan.LogCollector;
    using Xunit;

    public class LogFileCollectorTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CreateZipFileZipsTheLogFilesOntoTheDesktop(Boolean collectSystemInformation)
        {
            using (var logFolder = new TemporaryDirectory())
            using (var owner = new Form())
            {
                logFolder.WriteAllText("a.log", "a");
                logFolder.WriteAllText("b.log", "b");
                // Only *.log files are collected, so notes.txt must not appear in the zip.
                logFolder.WriteAllText("notes.txt", "not a log file");

                var zipPath = new LogFileCollector(owner).CreateZipFile(collectSystemInformation, false, new[] { logFolder.DirectoryPath });
                try
                {
                    Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Path.GetDirectoryName(zipPath));
                    var folderName = logFolder.DirectoryInfo.Name;
                    // Log files are stored under their folder's name with a backslash separator,
                    // and SystemInformation.txt sits at the root only when requested.
                    var expected = new[] { $@"{folderName}\a.log", $@"{folderName}\b.log" }.Concat(collectSystemInformation ? new[] { "SystemInformation.txt" } : new String[0]);
                    // The entry order is not fixed, so both lists are sorted first.
                    Assert.Equal(expected.OrderBy(name => name), ZipHelpers.GetFileNames(zipPath).OrderBy(name => name));
                }
                finally
                {
                    // The zip is written to the real desktop, so it is deleted even when an
                    // assertion fails.
                    File.Delete(zipPath);
                }
            }
        }
    }
}
