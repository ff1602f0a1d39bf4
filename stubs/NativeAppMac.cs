// Stand-in for the non-Windows native layer (Zalbevan2Mac.Native.NativeAppMac in NativeApi.dll),
// which is not part of this code base. NativeApiLoader creates it by name on non-Windows systems.
// Processes come from System.Diagnostics.Process; keyboard and mouse calls are traced and answered
// as the real layer answers; process start and exit events come from polling the process list.
// The other parts of INativeApi are absent here and come back as null.
namespace Zalbevan2Mac.Native
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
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

        public event EventHandler<NativeProcessEventArgs> ProcessStarted;

        public event EventHandler<NativeProcessEventArgs> ProcessExited;

        public event EventHandler<NativeProcessEventArgs> ProcessActivated;

        public NativeAppMac(INativeGui nativeGui)
        {
            this._nativeGui = nativeGui;
            this._processes = GetProcesses();
            this._pollTimer = new Timer(_ => this.Poll(), null, PollIntervalMilliseconds, Timeout.Infinite);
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

        public Int32[] GetProcessPorts(Int32 processId) => Array.Empty<Int32>();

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
            return true;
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
        /// the list is swapped before, so handlers see the new state. The timer is armed again
        /// only after a poll, so polls never overlap.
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

                foreach (var pair in previous.Where(p => !current.ContainsKey(p.Key)))
                {
                    this.ProcessExited?.Invoke(this, new NativeProcessEventArgs(pair.Key, 0, null, pair.Value));
                }

                foreach (var pair in current.Where(p => !previous.ContainsKey(p.Key)))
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
                    this._pollTimer.Change(PollIntervalMilliseconds, Timeout.Infinite);
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }
}
