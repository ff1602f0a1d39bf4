namespace Zalbevan.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Xunit;

    public class ConsoleApplicationTests
    {
        [Theory]
        [InlineData("echo -text=hi", 0, "hi")]
        [InlineData("echo -text=hi -silent", 0, "")]
        [InlineData("", 1, "ERROR 1: Invalid command line argument(s)")]
        [InlineData("echo", 2, "ERROR 2: Option 'text' is missing")]
        [InlineData("fail", 3, "ERROR 3: Unhandled exception [InvalidOperationException] failed")]
        public void ToolRunsWithOptionsAndExitCodes(String arguments, Int32 exitCode, String output)
        {
            // ConsoleTool.exe must sit next to the test assembly; it is run through mono.
            var toolPath = Path.Combine(Path.GetDirectoryName(typeof(ConsoleApplicationTests).Assembly.Location), "ConsoleTool.exe");
            var startInfo = new ProcessStartInfo("mono", $"\"{toolPath}\" {arguments}") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(startInfo))
            {
                // All output is read before WaitForExit, otherwise a full pipe buffer could block
                // both processes.
                var text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(exitCode, process.ExitCode);
                Assert.Contains(output, text);
                // The tool prints its name in a banner unless -silent is given.
                Assert.Equal(arguments.Contains("-silent"), !text.Contains("ConsoleTool"));
            }
        }
    }
}
