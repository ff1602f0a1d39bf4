namespace Zalbevan.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using Xunit;

    public class LoggingTests
    {
        [Fact]
        public void TracerAndPluginLogFileWriteWhenEnabledByFile()
        {
            // Local application data moves to a temporary folder, so the enable file and logs stay there.
            var dataHome = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            var enableFilePath = Tracer.GetEnableFilePath(Tracer.EnableLogsFileName);
            Assert.StartsWith(dataHome, enableFilePath);
            Directory.CreateDirectory(Path.GetDirectoryName(enableFilePath));
            File.WriteAllText(enableFilePath, "");

            Tracer.EnableLogFileIfRequired();
            Assert.True(Tracer.IsLogFileEnabled());
            Tracer.Warning("tracer line");
            // Plugins made by other tests may have fixed the plugin log folder already.
            typeof(PluginLogFile).GetField("_logDirectoryPath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            new PluginLogFile("DemoPlugin.dll").Info("plugin line");
            Tracer.EnableLogFile(false);
            Tracer.Warning("line after disabling");

            var mainLog = File.ReadAllText(Directory.GetFiles(Tracer.GetLogFileDirectory(), "*.log").Single());
            Assert.Contains("tracer line", mainLog);
            Assert.Contains("plugin line", mainLog);
            Assert.DoesNotContain("line after disabling", mainLog);
            Assert.Contains("plugin line", File.ReadAllText(Path.Combine(Tracer.GetLogFileDirectory(), "plugin_logs", "Demo.log")));
        }
    }
}
