namespace Zalbevan.Examples
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Threading;

    /// <summary>
    /// Does the host's part for one plugin: loads and starts the native layer, loads the plugin the
    /// way the device service does, drives a command and an adjustment through their queues, reads
    /// a display name, an adjustment value and an image, and unloads.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // The native layer may be missing. Every use below goes through ?., so the example
            // still runs without it and prints "not found".
            var nativeApi = NativeApiLoader.Load(null);
            nativeApi?.Start();
            Console.WriteLine($"Native layer: {nativeApi?.GetType().FullName ?? "not found"}");

            var plugin = new ExamplePlugin();
            var application = new ExampleApplication();
            // The service calls the private loaders by reflection, then TryLoad.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            // GetMethod returns null when the private name or its signature no longer matches, and
            // Invoke then throws a NullReferenceException. The application gets the plugin first,
            // then the plugin gets the application, and TryLoad runs only after both.
            typeof(ClientApplication).GetMethod("InternalLoad", flags).Invoke(application, new Object[] { plugin, nativeApi });
            typeof(Plugin).GetMethod("InternalLoad", flags).Invoke(plugin, new Object[] { nativeApi, application });
            plugin.TryLoad();
            // Modes[0] needs the plugin to have at least one mode.
            Console.WriteLine($"Plugin '{plugin.Name}' loaded, mode '{plugin.Modes[0].Name}', application running: {plugin.IsRunning()}");

            foreach (var action in plugin.GetActions())
            {
                Console.WriteLine($"  {(action.IsCommand ? "command   " : "adjustment")} {action.Name} '{action.DisplayName}'");
            }

            // The action is addressed by the full type name of its class, with no parameter.
            var command = new ActionString(plugin.Name, typeof(CounterCommand).FullName, null);
            var adjustment = new ActionString(plugin.Name, typeof(LevelAdjustment).FullName, null);
            plugin.EnqueueCommand(command, null);
            // Starting from level 0, +3 then -1 leaves the level at 2. A step larger than the
            // level stops at 0.
            plugin.EnqueueAdjustment(adjustment, null, 3);
            plugin.EnqueueAdjustment(adjustment, null, -1);
            // The queues run on their own threads.
            Thread.Sleep(500);

            // Reads "Counter 1" if the queued command ran within the wait above.
            plugin.TryGetActionDisplayNameProxy(command, PluginImageSize.None, out var displayName);
            Console.WriteLine($"Display name: '{displayName}'");
            // "2" once both adjustment steps have run.
            plugin.TryGetAdjustmentValueProxy(adjustment.ActionName, null, out var value);
            Console.WriteLine($"Adjustment value: {value}");
            var imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "command.png");
            // && skips SaveToFile when no image came back, so image is never used unset.
            if (plugin.TryGetActionImageProxy(command, PluginImageSize.Width90, out var image) && image.SaveToFile(imagePath))
            {
                Console.WriteLine($"Image: {imagePath} ({image.Width}x{image.Height})");
            }

            // The plugin is unloaded and disposed before the native layer it was given.
            plugin.TryUnload();
            plugin.Dispose();
            (nativeApi as IDisposable)?.Dispose();
            Console.WriteLine("Unloaded");
        }
    }

    /// <summary>
    /// The level lives on the plugin, so every LevelAdjustment instance shares it.
    /// </summary>
    internal class ExamplePlugin : Plugin
    {
        public Int32 Level { get; set; }
    }

    /// <summary>
    /// On this system the bundle name is matched against process names.
    /// </summary>
    internal class ExampleApplication : ClientApplication
    {
        protected override String GetBundleName() => "gedit";
    }

    internal class CounterCommand : PluginDynamicCommand
    {
        /// <summary>
        /// Each instance counts its own presses. The count is not saved.
        /// </summary>
        private Int32 _count;

        public CounterCommand()
            : base("Counter", "Counts its presses", "Example")
        {
        }

        protected override void RunCommand(String actionParameter)
        {
            this._count++;
            Console.WriteLine($"Command ran, count {this._count}");
            // Makes the host fetch the image again, which shows the new count.
            this.ActionImageChanged();
        }

        protected override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize) => $"Counter {this._count}";

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            // The builder is disposed after ToImage, so the image must not depend on it.
            using (var builder = new BitmapBuilder(imageSize))
            {
                builder.Clear(BitmapColor.Black);
                builder.DrawText($"{this._count}");
                return builder.ToImage();
            }
        }
    }

    internal class LevelAdjustment : PluginDynamicAdjustment
    {
        public LevelAdjustment()
            : base("Level", "A level from 0 up", "Example", true)
        {
        }

        /// <summary>
        /// The cast throws InvalidCastException if this action is attached to any plugin other than
        /// ExamplePlugin.
        /// </summary>
        private ExamplePlugin ExamplePlugin => (ExamplePlugin)this.Plugin;

        protected override void ApplyAdjustment(String actionParameter, Int32 diff)
        {
            // Clamped at 0: level 1 with diff -3 gives 0, not -2.
            this.ExamplePlugin.Level = Math.Max(0, this.ExamplePlugin.Level + diff);
            Console.WriteLine($"Adjustment by {diff}, level {this.ExamplePlugin.Level}");
            // Makes the host read GetAdjustmentValue again.
            this.AdjustmentValueChanged();
        }

        // The reset command of the adjustment.
        protected override void RunCommand(String actionParameter) => this.ExamplePlugin.Level = 0;

        protected override String GetAdjustmentValue(String actionParameter) => $"{this.ExamplePlugin.Level}";
    }
}
