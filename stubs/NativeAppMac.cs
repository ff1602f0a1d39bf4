// Stand-in for the non-Windows native layer (Zalbevan2Mac.Native.NativeAppMac in NativeApi.dll),
// which is not part of this code base. NativeApiLoader creates it by name on non-Windows systems.
// Processes come from System.Diagnostics.Process, and their listening TCP ports from /proc (the
// socket inodes of /proc/PID/fd in the LISTEN rows of /proc/net/tcp and tcp6); keyboard and mouse
// calls are traced and answered as the real layer answers; process start and exit events come from
// polling the process list between Start and Stop.
// The other parts of INativeApi are absent here and come back as null.
namespace Zalbevan2Mac.Native
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using Zalbevan;
    using Zalbevan.Midi;

    public class NativeAppMac : INativeApi, INativeMethods, INativeProcessEvents, IDisposable
    {
        private const Int32 PollIntervalMilliseconds = 200;

        private readonly INativeGui _nativeGui;
        private readonly Timer _pollTimer;
        private readonly Object _lockObject = new Object();
        private Dictionary<Int32, String> _processes;
        private Int32 _activeProcessId = Process.GetCurrentProcess().Id;
        private Int32 _keyboardLayoutId = CultureInfo.CurrentCulture.KeyboardLayoutId;
        private Boolean _isStarted;

        public event EventHandler<NativeProcessEventArgs> ProcessStarted;

        public event EventHandler<NativeProcessEventArgs> ProcessExited;

        public event EventHandler<NativeProcessEventArgs> ProcessActivated;

        public NativeAppMac(INativeGui nativeGui)
        {
            this._nativeGui = nativeGui;
            this._processes = GetProcesses();
            this._pollTimer = new Timer(_ => this.Poll(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Start()
        {
            lock (this._lockObject)
            {
                this._isStarted = true;
                this._pollTimer.Change(PollIntervalMilliseconds, Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (this._lockObject)
            {
                this._isStarted = false;
                this._pollTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        public IZalbevanMidiDevices GetZalbevanMidiDevices() => null;
        public IMidiDevice GetMidiDevice() => null;
        public INativeMethods GetNativeMethods() => this;
        public INativeKeyboard GetNativeKeyboard() => null;
        public INativeUsbEvents GetNativeUsbEvents() => null;
        public INativeSystemEvents GetNativeSystemEvents() => null;
        public INativeGui GetNativeGui() => this._nativeGui;
        public INativeProcessEvents GetNativeProcessEvents() => this;
        public INativeBluetooth GetNativeBluetooth() => null;
        public INativeOverlay GetNativeOverlay() => null;
        public INativeSoundPlayer CreateNativeSoundPlayer() => null;
        public INativeService GetNativeService() => null;
        public INativeBlock GetNativeBlock() => null;

        public Int32 GetProcessId(String processName)
            => GetProcesses().Where(p => p.Value == processName).Select(p => p.Key).DefaultIfEmpty(-1).Min();

        /// <summary>
        /// There is no foreground window here: the active process is this one until another is
        /// activated.
        /// </summary>
        public String GetActiveProcessName()
        {
            lock (this._lockObject)
            {
                return this._processes.TryGetValue(this._activeProcessId, out var name) ? name : null;
            }
        }

        public String[] GetRunningProcessNames()
        {
            lock (this._lockObject)
            {
                return this._processes.Values.Distinct().ToArray();
            }
        }

        public void ActivateProcess(Int32 processId)
        {
            String name;
            lock (this._lockObject)
            {
                if (!this._processes.TryGetValue(processId, out name))
                {
                    return;
                }

                this._activeProcessId = processId;
            }

            this.ProcessActivated?.Invoke(this, new NativeProcessEventArgs(processId, 0, null, name));
        }

        public Boolean ExitProcess(Int32 processId, Int32 timeoutInMilliseconds)
        {
            try
            {
                using (var process = Process.GetProcessById(processId))
                {
                    process.Kill();
                }

                // Process.WaitForExit does not wait for a process that is not a child here.
                var stopwatch = Stopwatch.StartNew();
                while (GetProcesses().ContainsKey(processId))
                {
                    if (stopwatch.ElapsedMilliseconds > Math.Max(timeoutInMilliseconds, 1000))
                    {
                        return false;
                    }

                    Thread.Sleep(50);
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"Cannot exit process {processId}");
                return false;
            }
        }

        /// <summary>
        /// The TCP ports the process listens on: the rows of /proc/net/tcp and tcp6 in state 0A
        /// (LISTEN) whose inode is one of the process's sockets; the local port is the hex after
        /// the colon of the local address. An unknown process has none.
        /// </summary>
        public Int32[] GetProcessPorts(Int32 processId)
        {
            try
            {
                var inodes = new HashSet<String>(Directory.GetFiles($"/proc/{processId}/fd").Select(ReadLink)
                    .Where(l => l.StartsWith("socket:[")).Select(l => l.Substring(8, l.Length - 9)));
                return new[] { "/proc/net/tcp", "/proc/net/tcp6" }.Where(File.Exists).SelectMany(File.ReadLines)
                    .Select(l => l.Split((Char[])null, StringSplitOptions.RemoveEmptyEntries))
                    .Where(c => c[3] == "0A" && inodes.Contains(c[9]))
                    .Select(c => Convert.ToInt32(c[1].Substring(c[1].IndexOf(':') + 1), 16))
                    .Distinct().ToArray();
            }
            catch (Exception)
            {
                return Array.Empty<Int32>();
            }
        }

        public Boolean SendKeyboardShortcut(Char c, ModifierKey modifierKeys, Int32 keyboardLayoutId = -1)
        {
            Tracer.Trace($"NativeAppMac: shortcut '{c}' {modifierKeys} layout {keyboardLayoutId}");
            return true;
        }

        public Boolean SendKeyboardShortcut(VirtualKeyCode virtualKeyCode, ModifierKey modifierKeys, Int32 keyboardLayoutId = -1)
        {
            Tracer.Trace($"NativeAppMac: shortcut {virtualKeyCode} {modifierKeys} layout {keyboardLayoutId}");
            return true;
        }

        public Boolean TryChangeKeyboardLayout(Int32 keyboardLayoutId, out Int32 previousKeyboardLayoutId)
        {
            previousKeyboardLayoutId = Interlocked.Exchange(ref this._keyboardLayoutId, keyboardLayoutId);
            Tracer.Trace($"NativeAppMac: keyboard layout {previousKeyboardLayoutId} -> {keyboardLayoutId}");
            return previousKeyboardLayoutId != keyboardLayoutId;
        }

        public void ChangeNativeKeyboardLayout(Int32 keyboardLayoutId)
        {
            this._keyboardLayoutId = keyboardLayoutId;
            Tracer.Trace($"NativeAppMac: keyboard layout {keyboardLayoutId}");
        }

        public void MouseClick(MouseButton button) => Tracer.Trace($"NativeAppMac: mouse click {button}");
        public void MouseDoubleClick(MouseButton button) => Tracer.Trace($"NativeAppMac: mouse double click {button}");
        public void MouseMove(Int32 deltaX, Int32 deltaY) => Tracer.Trace($"NativeAppMac: mouse move {deltaX} {deltaY}");
        public void MouseWheelMove(Int32 clicks) => Tracer.Trace($"NativeAppMac: mouse wheel {clicks}");

        public void Dispose() => this._pollTimer.Dispose();

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr readlink(String path, Byte[] buffer, IntPtr size);

        /// <summary>
        /// .NET Framework cannot read a link's target; an fd closed meanwhile reads as empty.
        /// </summary>
        private static String ReadLink(String path)
        {
            var buffer = new Byte[256];
            var length = readlink(path, buffer, (IntPtr)buffer.Length).ToInt32();
            return length > 0 ? Encoding.UTF8.GetString(buffer, 0, length) : String.Empty;
        }

        private static Dictionary<Int32, String> GetProcesses()
        {
            var processes = new Dictionary<Int32, String>();
            foreach (var process in Process.GetProcesses())
            {
                try
                {
                    if (!IsZombie(process.Id))
                    {
                        processes[process.Id] = process.ProcessName;
                    }
                }
                catch (InvalidOperationException)
                {
                    // The process exited while the list was read.
                }
                process.Dispose();
            }

            return processes;
        }

        /// <summary>
        /// An exited process whose parent has not reaped it is still listed; it counts as exited.
        /// </summary>
        private static Boolean IsZombie(Int32 processId)
        {
            try
            {
                var stat = File.ReadAllText($"/proc/{processId}/stat");
                return stat[stat.LastIndexOf(')') + 2] == 'Z';
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Compares the process list with the one before and raises an event for each change;
        /// the list is swapped before, so handlers see the new state. A process whose name changed
        /// under the same id has exec'd another program (open's nohup does): the old one exits and
        /// the new one starts. The timer is armed again only after a poll, so polls never overlap,
        /// and not after Stop.
        /// </summary>
        private void Poll()
        {
            try
            {
                Dictionary<Int32, String> previous;
                var current = GetProcesses();
                lock (this._lockObject)
                {
                    previous = this._processes;
                    this._processes = current;
                }

                foreach (var pair in previous.Where(p => !current.TryGetValue(p.Key, out var name) || name != p.Value))
                {
                    this.ProcessExited?.Invoke(this, new NativeProcessEventArgs(pair.Key, 0, null, pair.Value));
                }

                foreach (var pair in current.Where(p => !previous.TryGetValue(p.Key, out var name) || name != p.Value))
                {
                    this.ProcessStarted?.Invoke(this, new NativeProcessEventArgs(pair.Key, 0, null, pair.Value));
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "NativeAppMac: cannot poll processes");
            }
            finally
            {
                try
                {
                    lock (this._lockObject)
                    {
                        if (this._isStarted)
                        {
                            this._pollTimer.Change(PollIntervalMilliseconds, Timeout.Infinite);
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }
}
