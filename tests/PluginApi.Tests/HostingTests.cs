namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Xunit;

    // Plugin author's code: a command folder, found among the public types like the pages.
#pragma warning disable CS0618 // deprecated, and still loaded
    public class TestFolder : PluginCommandFolder
#pragma warning restore CS0618
    {
        public TestFolder()
            : base("Folder", "Folders")
        {
        }

        /// <summary>
        /// No actions are needed; the test only checks that the folder is found on each load.
        /// </summary>
        protected override IEnumerable<String> GetActions(DeviceControlActionType controlActionType) => Array.Empty<String>();
    }

    /// <summary>
    /// Drives a plugin the way the device service does: the native layer from NativeApiLoader,
    /// the private loaders by reflection, then the public calls.
    /// </summary>
    public class HostingTests
    {
        /// <summary>
        /// Adjustments are named by their full type name, and their reset action is this name
        /// prefixed with "Reset".
        /// </summary>
        private static readonly String AdjustmentName = typeof(TestAdjustment).FullName;

        private static TestPlugin Load(String bundleName = "none")
        {
            // Each load gets its own TestApplication, whose bundle name the client application
            // test sets to the copied process name.
            return PluginHost.Load(new TestPlugin(), new TestApplication(bundleName));
        }

        private static ActionString Action<T>(String parameter = null) => new ActionString("Test", typeof(T).FullName, parameter);

        /// <summary>
        /// Waits at most 5 s for the next handler call and returns "timeout" instead of throwing,
        /// so the failing assertion shows which call is missing.
        /// </summary>
        private static String Next(TestPlugin plugin) => plugin.Calls.TryTake(out var call, 5000) ? call : "timeout";

        [Fact]
        public void LoadFindsActionsAndPagesAndUnloadRemovesThem()
        {
            var plugin = Load();
            var command = plugin.DynamicCommands.GetActions().OfType<TestCommand>().Single();
            var page = plugin.DynamicButtonPages.GetPages().OfType<TestPage>().Single();
            Assert.Equal("main", plugin.Modes.Single().Name);
            Assert.True(command.IsLoaded);
            // The login URL is built on the service's callback URL base.
            Assert.Equal($"{plugin.ServiceEvents.GetCallbackUrlBase()}/preference/account/login", ((PluginPreferenceAccount)plugin.PluginPreferences.Single()).LoginUrl);
            // Subset, not equality, because the host registers further actions besides the
            // plugin's own.
            Assert.Subset(new HashSet<String>(plugin.GetActions().Select(a => a.Name)), new HashSet<String> { command.Name, AdjustmentName, "Reset" + AdjustmentName, page.CommandName });

            plugin.TryUnload();
            Assert.False(command.IsLoaded);
            // EndsWith covers both the adjustment and its "Reset" action.
            Assert.DoesNotContain(plugin.GetActions(), a => a.Name.EndsWith(AdjustmentName) || a.Name == command.Name);

            // Loading again finds the command folder again, although its action stayed registered.
            Assert.True(plugin.TryLoad());
            Assert.Single(plugin.CommandFolders.GetPages());
            plugin.TryUnload();
            plugin.Dispose();
        }

        [Fact]
        public void CommandsAndAdjustmentsReachTheirHandlersInQueueOrder()
        {
            var plugin = Load();
            plugin.EnqueueCommand(Action<TestCommand>("a"), null);
            // An action name no class claims reaches the plugin's own handler, reported as "plugin
            // Unknown".
            plugin.EnqueueCommand(new ActionString("Test", "Unknown", null), null);
            // ToResetString turns the adjustment into its reset action, which is queued and run as
            // a command.
            plugin.EnqueueCommand(new ActionString(Action<TestAdjustment>().ToResetString()), null);
            Assert.Equal(new[] { "command a", "plugin Unknown", "reset" }, new[] { Next(plugin), Next(plugin), Next(plugin) });

            plugin.EnqueueAdjustment(Action<TestAdjustment>(), null, 3);
            Assert.Equal("adjustment 3", Next(plugin));
            // Unknown adjustments reach the plugin handler too, with the diff passed on unchanged.
            plugin.EnqueueAdjustment(new ActionString("Test", "Unknown", null), null, -2);
            Assert.Equal("plugin Unknown -2", Next(plugin));
            plugin.TryUnload();
            plugin.Dispose();
        }

        [Fact]
        public void DisplayNamesImagesAndValuesComeThroughTheProxies()
        {
            var plugin = Load();
            Assert.True(plugin.TryGetActionDisplayNameProxy(Action<TestCommand>("a"), PluginImageSize.None, out var displayName));
            Assert.Equal("Switch a", displayName);
            Assert.Equal("Level", plugin.GetActionDisplayName(Action<TestAdjustment>()));
            // NoAction is shown as a single space, never as an empty name.
            Assert.Equal(" ", plugin.GetActionDisplayName(new ActionString(ActionString.NoAction), PluginImageSize.Width90));
            var culture = Thread.CurrentThread.CurrentUICulture;
            // The culture is read when the plugin loads, so it is switched only for this load and
            // restored at once, leaving other tests in the default culture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("de");
            var germanPlugin = Load();
            Thread.CurrentThread.CurrentUICulture = culture;
            Assert.True(germanPlugin.TryGetActionDisplayNameProxy(Action<TestCommand>("a"), PluginImageSize.None, out displayName));
            Assert.Equal("Schalter a", displayName);
            germanPlugin.Dispose();

            Assert.True(plugin.TryGetActionImageProxy(Action<TestCommand>("a"), PluginImageSize.Width60, out var image));
            // A Width60 request yields a 50-pixel image.
            Assert.Equal(50, image.Width);
            Assert.True(plugin.TryGetActionLibraryImageProxy(Action<TestAdjustment>(), out var imageName, out var libraryName));
            Assert.Equal("level.png Test.zip", imageName + " " + libraryName);

            plugin.Level = 7;
            Assert.True(plugin.TryGetAdjustmentValueProxy(AdjustmentName, null, out var value));
            // The value text comes from plugin.Level with a percent sign, so 7 becomes "7%".
            Assert.Equal("7%", value);
            Assert.False(plugin.TryGetAdjustmentValueProxy("Unknown", null, out _));
            plugin.TryUnload();
            plugin.Dispose();
        }

        [Fact]
        public void ClientApplicationFollowsTheProcessEvents()
        {
            // A copy of python3 runs without arguments until it is stopped, as a started
            // application does, listening on a free port from the sitecustomize.py on its
            // PYTHONPATH; "open -b NAME" of stubs/bin starts it from PATH.
            var name = $"zlbv{Process.GetCurrentProcess().Id}";
            var directory = Path.Combine(Path.GetTempPath(), name);
            Directory.CreateDirectory(directory);
            // The copy has a name unique to this test run, so the cleanup finds and kills it by
            // name without touching any other python3 process.
            File.Copy("/usr/bin/python3", Path.Combine(directory, name), true);
            var port = NetworkHelpers.GetFreeTcpPort();
            // The process blocks in accept() and keeps running until it is stopped, while its port
            // shows as open.
            File.WriteAllText(Path.Combine(directory, "sitecustomize.py"), $"import socket\nsocket.create_server(('127.0.0.1', {port})).accept()\n");
            Environment.SetEnvironmentVariable("PYTHONPATH", directory);
            // The stubs folder is found relative to the test assembly's output folder, five levels
            // up.
            var stubs = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(HostingTests).Assembly.Location), "../../../../../stubs/bin"));
            // The stubs come first in PATH so their "open" is used in place of any other.
            Environment.SetEnvironmentVariable("PATH", $"{stubs}:{directory}:{Environment.GetEnvironmentVariable("PATH")}");

            var plugin = Load(name);
            var application = plugin.ClientApplication;
            var events = new System.Collections.Concurrent.BlockingCollection<String>();
            application.ApplicationStarted += (s, e) => events.Add("started");
            application.ApplicationStopped += (s, e) => events.Add("stopped");
            application.ApplicationActivated += (s, e) => events.Add("activated");
            application.ApplicationDeactivated += (s, e) => events.Add("deactivated");
            String NextEvent() => events.TryTake(out var e, 15000) ? e : "timeout";
            try
            {
                Assert.False(plugin.IsRunning());
                application.Start();
                Assert.Equal("started", NextEvent());
                Assert.True(plugin.IsRunning());
                Assert.False(plugin.IsActive());
                // The port opens after the start event, so it is polled for up to 15 s.
                Assert.True(SpinWait.SpinUntil(() => application.GetOpenTcpIpPorts().Contains(port), 15000));

                application.Activate();
                Assert.Equal("activated", NextEvent());
                Assert.True(plugin.IsActive());
                // Bringing the test process to the front is what deactivates the started
                // application.
                PluginHost.NativeApi.Value.GetNativeMethods().ActivateProcess(Process.GetCurrentProcess().Id);
                Assert.Equal("deactivated", NextEvent());
                Assert.False(plugin.IsActive());

                Assert.True(application.Exit(1000));
                Assert.Equal("stopped", NextEvent());
                Assert.False(plugin.IsRunning());
            }
            finally
            {
                // Copies left running by a failed assertion are killed before their folder is
                // deleted.
                foreach (var process in Process.GetProcessesByName(name))
                {
                    process.Kill();
                }
                plugin.Dispose();
                Directory.Delete(directory, true);
            }
        }
    }
}
