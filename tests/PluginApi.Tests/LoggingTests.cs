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
            // Checks that the redirect took effect before any file is written.
            Assert.StartsWith(dataHome, enableFilePath);
            Directory.CreateDirectory(Path.GetDirectoryName(enableFilePath));
            // Logging is enabled by the file being there; it is written empty.
            File.WriteAllText(enableFilePath, "");

            Tracer.EnableLogFileIfRequired();
            Assert.True(Tracer.IsLogFileEnabled());
            Tracer.Warning("tracer line");
            // Plugins made by other tests may have fixed the plugin log folder already.
            typeof(PluginLogFile).GetField("_logDirectoryPath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            // "DemoPlugin.dll" gives the log "Demo.log": the extension and the "Plugin" suffix are
            // dropped.
            var pluginLogFile = new PluginLogFile("DemoPlugin.dll");
            pluginLogFile.Info("plugin line");
#pragma warning disable CS0618 // Obsolete, but still offered to plugins.
            // Writes the "| ------" line checked in the plugin log below.
            pluginLogFile.WriteOpenLine();
#pragma warning restore CS0618
            // After disabling, tracer lines must no longer reach the main log.
            Tracer.EnableLogFile(false);
            Tracer.Warning("line after disabling");

            // The fresh folder must hold exactly one main log file.
            var mainLog = File.ReadAllText(Directory.GetFiles(Tracer.GetLogFileDirectory(), "*.log").Single());
            Assert.Contains("tracer line", mainLog);
            // Plugin lines go to the main log as well as to the plugin's own file.
            Assert.Contains("plugin line", mainLog);
            Assert.DoesNotContain("line after disabling", mainLog);
            var pluginLog = File.ReadAllText(Path.Combine(Tracer.GetLogFileDirectory(), "plugin_logs", "Demo.log"));
            Assert.Contains("plugin line", pluginLog);
            Assert.Contains("| ------", pluginLog);
        }
    }
}
