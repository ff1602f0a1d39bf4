namespace Zalbevan.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;

    using NAudio.Utils;
    using NAudio.Wave;
    using Windows.Devices.Bluetooth;
    using Xunit;

    /// <summary>
    /// These tests run where the Windows parts of the native layer are missing, and each one checks
    /// what the code does in their place.
    /// </summary>
    public class NativeApiTests
    {
        [Fact]
        public void LoaderFindsNativeApiAndTheWindowsTypeFailsOnItsMissingCalls()
        {
            // The loader expects NativeApi.dll directly in the binary directory, not in a
            // subfolder.
            var filePath = NativeApiLoader.GetNativeApiFilePath();
            Assert.Equal(Path.Combine(Helpers.GetZalbevanBinaryDirectory(), "NativeApi.dll"), filePath);

            // Not on Windows the loader asks the library for the macOS class.
            var nativeApi = NativeApiLoader.Load(null);
            // Start is called before the instance is used, and the started instance is disposed
            // before the Windows type is tried.
            nativeApi.Start();
            Assert.Equal("Zalbevan2Mac.Native.NativeAppMac", nativeApi.GetType().FullName);
            ((IDisposable)nativeApi).Dispose();

            // The same file is loaded again by path to reach the Windows type, which the loader
            // does not pick here.
            var windowsType = Assembly.LoadFile(filePath).GetType("Zalbevan.NativeApi");
            Assert.True(typeof(INativeApi).IsAssignableFrom(windowsType));
            // Reflection wraps a constructor's exception in TargetInvocationException, so the real
            // failure is the inner one. Without the cast, a bare null would be taken as the whole
            // argument array and would select the parameterless constructor.
            var ex = Assert.Throws<TargetInvocationException>(() => Activator.CreateInstance(windowsType, (INativeGui)null));
            // The first Windows part it needs here is the overlay's Segoe UI font.
            Assert.IsAssignableFrom<IOException>(ex.InnerException);
        }

        [Fact]
        public void BluetoothConnectsSendsInChunksReceivesAndDisconnects()
        {
            // Both devices share the service GUID. The host writes to rx, and tx is the
            // characteristic that notifies the host.
            var uart = new Guid("6E400001-B5A3-F393-E0A9-E50E24DCCA9E");
            var rx = new Guid("6E400002-B5A3-F393-E0A9-E50E24DCCA9E");
            var tx = new Guid("6E400003-B5A3-F393-E0A9-E50E24DCCA9E");
            // 0xE45F01ABCDEF is E4:5F:01:AB:CD:EF as a 48-bit number. 23 is the PDU size that sets
            // the chunk size below.
            var device = BluetoothLEDevice.Add(0xE45F01ABCDEF, 23, uart, rx, tx);
            // This device has no tx characteristic, so connecting to it must fail.
            BluetoothLEDevice.Add(0xE45F01ABCD00, 23, uart, rx);

            var bluetooth = new NativeBluetooth();
            NativeBluetoothConnectedEventArgs connected = null;
            NativeBluetoothDataReceivedEventArgs received = null;
            // DeviceDisconnected may be raised on another thread, so the test waits on an event
            // instead of a field.
            var disconnected = new ManualResetEventSlim();
            bluetooth.DeviceConnected += (s, e) => connected = e;
            bluetooth.DataReceived += (s, e) => received = e;
            bluetooth.DeviceDisconnected += (s, e) => disconnected.Set();

            // No device at the address, and a device without the TX characteristic.
            Assert.False(bluetooth.Connect("E4:5F:01:AB:CD:01", "none", -60));
            Assert.False(bluetooth.Connect("E4:5F:01:AB:CD:00", "half", -60));
            // Neither failed connect raised DeviceConnected.
            Assert.Null(connected);

            Assert.True(bluetooth.Connect("E4:5F:01:AB:CD:EF", "Zalbevan", -58));
            Assert.Equal("Zalbevan", connected.Name);
            // The signal strength given to Connect is passed through unchanged.
            Assert.Equal(-58, connected.RawSignalStrengthInDBm);

            // A 23-byte PDU carries 20 bytes of data.
            var data = Enumerable.Range(0, 45).Select(i => (Byte)i).ToArray();
            Assert.True(bluetooth.Send("E4:5F:01:AB:CD:EF", data));
            var written = device.GetCharacteristic(rx).Written;
            // 45 bytes split into 20-byte chunks gives 20 + 20 + 5, written in order.
            Assert.Equal(new[] { 20, 20, 5 }, written.Select(w => w.Length));
            Assert.Equal(data, written.SelectMany(w => w));

            // The notification is reported with the device's address in colon form, not as the
            // number.
            device.GetCharacteristic(tx).Notify(new Byte[] { 1, 2, 3 });
            Assert.Equal("E4:5F:01:AB:CD:EF", received.BluetoothAddress);
            Assert.Equal(new Byte[] { 1, 2, 3 }, received.Data);

            device.Disconnect();
            Assert.True(disconnected.Wait(5000));
            // Once the device is gone, Send returns false instead of throwing.
            Assert.False(bluetooth.Send("E4:5F:01:AB:CD:EF", data));
        }

        [Fact]
        public void SoundPlayerReadsStreamsAndReportsItsState()
        {
            // 8000 Hz, 16-bit mono: the 1600 bytes written below are 800 samples, a tenth of a
            // second.
            var format = new WaveFormat(8000, 16, 1);
            Stream Write(Func<Stream, WaveFormat, Stream> createWriter)
            {
                var stream = new MemoryStream();
                // IgnoreDisposeStream keeps the MemoryStream open when the writer is disposed. The
                // writer has to be disposed to finish its header, so the stream is only rewound
                // after that.
                using (var writer = createWriter(new IgnoreDisposeStream(stream), format))
                {
                    writer.Write(new Byte[1600], 0, 1600);
                }
                stream.Position = 0;
                return stream;
            }

            // Three MPEG-1 Layer III frames, 128 kbit/s at 44.1 kHz: 417 bytes each.
            var mp3 = new MemoryStream();
            // Each frame is its 4-byte header plus 413 zero bytes, 1251 bytes in all.
            for (var i = 0; i < 3; i++)
            {
                mp3.Write(new Byte[] { 0xFF, 0xFB, 0x90, 0x64 }, 0, 4);
                mp3.Write(new Byte[413], 0, 413);
            }
            mp3.Position = 0;

            // The streams are read, but the output device (winmm) and the MP3 decoder (ACM) are
            // Windows parts, so nothing loads to the end and nothing plays here.
            foreach (var (stream, fileFormat, state) in new[]
            {
                (Write((s, f) => new WaveFileWriter(s, f)), NativeSoundPlayerFileFormat.Wave, NativeSoundPlayerPlaybackState.Stopped),
                (Write((s, f) => new AiffFileWriter(s, f)), NativeSoundPlayerFileFormat.Aiff, NativeSoundPlayerPlaybackState.Stopped),
                (mp3, NativeSoundPlayerFileFormat.Mpeg3, NativeSoundPlayerPlaybackState.NotLoaded),
                (new MemoryStream(new Byte[100]), NativeSoundPlayerFileFormat.Wave, NativeSoundPlayerPlaybackState.NotLoaded),
            })
            {
                // A fresh player for each case, so every case starts from NotLoaded.
                using (var player = new SoundPlayer())
                {
                    Assert.Equal(NativeSoundPlayerPlaybackState.NotLoaded, player.GetPlaybackState());
                    // Load fails for all four cases. The state afterwards shows how far each got:
                    // Stopped for the read WAV and AIFF, NotLoaded for the MP3 and for 100 zero
                    // bytes that are no WAV file.
                    Assert.False(player.Load(stream, fileFormat));
                    Assert.Equal(state, player.GetPlaybackState());
                    // With no output device, every playback call reports failure.
                    Assert.False(player.Play());
                    Assert.False(player.Pause());
                    Assert.False(player.Stop());
                }
            }
        }

        [Fact]
        public void ServiceAutoStartupLivesInTheRunKey()
        {
            const String runKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
            var service = new NativeService();
            // Deleted first so that a value left by an earlier run cannot satisfy the first
            // assert.
            Registry64.DeleteValue(Registry64Hive.CurrentUser, runKey, "Zalbevan2");
            Assert.False(service.IsServiceAutoStartupEnabled());

            // Enabling needs the service executable beside the binaries.
            service.EnableServiceAutoStartup(true);
            // No service executable sits beside the binaries here, so enabling leaves the value
            // absent.
            Assert.False(service.IsServiceAutoStartupEnabled());

            // A value written by hand under the name counts as enabled.
            Assert.True(Registry64.WriteValue(Registry64Hive.CurrentUser, runKey, "Zalbevan2", "\"Zalbevan2.exe\" -noui"));
            Assert.True(service.IsServiceAutoStartupEnabled());
            service.EnableServiceAutoStartup(false);
            Assert.False(service.IsServiceAutoStartupEnabled());
            // Disabling deletes the value itself, not just its data.
            Assert.False(Registry64.TryReadValue(Registry64Hive.CurrentUser, runKey, "Zalbevan2", out _));
        }

        [Fact]
        public void Win32ProcessNamesAndWatcherWithoutWin32()
        {
            // The executable's folder decides the returned name, whatever name is passed in.
            Assert.Equal("lightroom_cc", Win32Process.GetProcessName("Lightroom", "/Program Files/Adobe/Lightroom CC/lightroom.exe"));
            Assert.Equal("Lightroom", Win32Process.GetProcessName("Lightroom", "/Program Files/Adobe/Lightroom Classic/lightroom.exe"));
            // LibreOffice is named by its window title; with no window it keeps its own name.
            Assert.Equal("soffice", new Win32Process(1, 0, "/opt/soffice.exe").GetProcessName());

            // Without the Tool Help calls a lookup fails as null, and a process counts as not running.
            Assert.Null(Win32Process.FromProcessName("soffice"));
            Assert.False(Win32Process.IsRunning(1));
            // The watcher starts and stops without Win32 and simply finds no process.
            using (var watcher = new Win32ProcessWatcher())
            {
                watcher.Start();
                Assert.False(watcher.TryGetProcess(1, out _));
                watcher.Stop();
            }
        }
    }
}
