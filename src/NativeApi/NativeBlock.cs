/*
 * A single shared instance that acts on native windows and input. It makes the main windows of
 * every process sharing a given process's name topmost and non-activating, or docks them to a
 * screen edge. It also runs a drag adjustment: while the left button is held, low-level mouse and
 * keyboard hooks turn cursor movement into AdjustmentChanged events and snap the cursor back.
 * StartAdjustment records the cursor and installs the hooks. A button release or Escape calls
 * StopAdjustment, which removes them and restores the cursor.
 */
namespace Zalbevan
{
    using System;
    using System.Linq;
    using System.Threading;

    using Zalbevan.WinApi;

    public class NativeBlock : INativeBlock
    {
        /// <summary>
        /// True from a successful StartAdjustment until StopAdjustment. It blocks a second start
        /// and stops mouse moves from firing events afterwards.
        /// </summary>
        private bool _adjustmentRunning;
        private string _deviceId;
        private Int32 _controlId;
        /// <summary>
        /// The cursor position at start: every move is measured from here, and the cursor returns
        /// here after each event and on stop.
        /// </summary>
        private Int32 _originalMouseX;
        private Int32 _originalMouseY;

        /// <summary>
        /// Lazy creates the single instance on first access to Instance, and its default mode is
        /// thread-safe.
        /// </summary>
        private static readonly Lazy<NativeBlock> _lazy = new Lazy<NativeBlock>(() => new NativeBlock());

        public static NativeBlock Instance => _lazy.Value;

        private readonly MessageHookMouseLowLevel _mouseHook = new MessageHookMouseLowLevel();
        private readonly KeyboardHook _keyboardHook = new KeyboardHook();

        private NativeBlock()
        {
        }

        // Topmost lock

        public Boolean SetMainWindowTopMostAndNoActive(Int32 processId)
        {
            if (!this.TryGetProcesses(processId, out var processes))
            {
                return false;
            }
            foreach (var process in processes)
            {
                // Set window topmost and no-active
                var handle = process.GetMainWindowHandle();
                if (handle != IntPtr.Zero)
                {
                    var flags = Win32ApiHelpers.GetWindowLong(handle, Win32NativeMethods.GWL_EXSTYLE);
                    // ORs the flags into the existing extended style, so other style bits are
                    // kept.
                    flags |= Win32NativeMethods.WS_EX_TOPMOST | Win32NativeMethods.WS_EX_NOACTIVATE;
                    Win32ApiHelpers.SetWindowLong(handle, Win32NativeMethods.GWL_EXSTYLE, flags);

                    // Lock window z-order
                    var win32TopMostWindow = Win32TopMostWindows.Instance;
                    win32TopMostWindow.Lock(handle);
                }
            }
            // True once processes are found, even if none had a main window.
            return true;
        }

        /// <summary>
        /// Resolves the ID to a process name and returns all processes with that name, so callers
        /// act on every instance of that program. Returns false for a negative ID, an unknown name
        /// or no match.
        /// </summary>
        private Boolean TryGetProcesses(Int32 processId, out System.Collections.Generic.IEnumerable<Win32Process> processes)
        {
            if (processId < 0)
            {
                Tracer.Error($"Invalid process ID {processId}");
                processes = null;
                return false;
            }
#pragma warning disable LD0003 // Object reference may be null
            var processName = Win32Process.FromProcessId(processId)?.ProcessName;
#pragma warning restore LD0003 // Object reference may be null
            if (String.IsNullOrEmpty(processName))
            {
                Tracer.Error($"Name not found for process ID {processId}");
                processes = null;
                return false;
            }
            processes = Win32Process.FromProcessName(processName);
            if ((processes == null) || !processes.Any())
            {
                Tracer.Error($"No processes found for process ID {processId} '{processName}'");
                return false;
            }
            return true;
        }

        // Native adjustments

        public event EventHandler<NativeBlockAdjustmentStartedEventArgs> AdjustmentStarted;

        public event EventHandler<NativeBlockAdjustmentChangedEventArgs> AdjustmentChanged;

        public event EventHandler<NativeBlockAdjustmentStoppedEventArgs> AdjustmentStopped;

        /// <summary>
        /// Starts only while the left button is held down (high bit 0x8000 of GetAsyncKeyState) and
        /// the cursor position can be read.
        /// </summary>
        public Boolean StartAdjustment(String deviceId, Int32 controlId)
        {
            if (this._adjustmentRunning)
            {
                Tracer.Error("Block adjustment is already in progress");
                return false;
            }

            // If mouse button is not pressed
            if (((Win32NativeMethods.GetAsyncKeyState(Win32NativeMethods.VK_LBUTTON) & 0x8000) == 0) || !Win32NativeMethods.GetCursorPos(out var mousePoint))
            {
                Tracer.Error("Block adjustment cannot start because mouse button is not pressed");
                return false;
            }

            // Original mouse position
            this._originalMouseX = mousePoint.X;
            this._originalMouseY = mousePoint.Y;

            // Setup mouse hook
            this._mouseHook.MouseEvent += this.OnMouseEvent;
            // The hooks are attached before _adjustmentRunning is set, so a move that arrives in
            // between is ignored.
            this._mouseHook.Start();

            // Setup keyboard hook
            this._keyboardHook.KeyboardEvent += this.OnKeyboardEvent;
            this._keyboardHook.Start();

            // Flag
            this._deviceId = deviceId;
            this._controlId = controlId;
            this._adjustmentRunning = true;

            // Fire event
            var handler = this.AdjustmentStarted;
            if (handler != null)
            {
                Helpers.BeginInvoke(handler, this, new NativeBlockAdjustmentStartedEventArgs(this._deviceId, this._controlId));
            }
            return true;
        }

        private void StopAdjustment()
        {
            if (!this._adjustmentRunning)
            {
                Tracer.Warning("Block adjustment is not in progress");
                return;
            }

            // Cleared first, so moves handled while the hooks are removed fire nothing more.
            this._adjustmentRunning = false;

            // Undo mouse hook
            this._mouseHook.Stop();
            this._mouseHook.MouseEvent -= this.OnMouseEvent;

            // Undo keyboard hook
            this._keyboardHook.Stop();
            this._keyboardHook.KeyboardEvent -= this.OnKeyboardEvent;

            // Reset original mouse position
            Win32NativeMethods.SetCursorPos(this._originalMouseX, this._originalMouseY);

            // Fire event
            var handler = this.AdjustmentStopped;
            if (handler != null)
            {
                Helpers.BeginInvoke(handler, this, new NativeBlockAdjustmentStoppedEventArgs(_deviceId, this._controlId));
            }
        }

        private void OnMouseEvent(Object sender, MessageHookMouseLowLevelEventArgs e)
        {
            // A button release always calls StopAdjustment, which only warns if no adjustment is
            // running.
            if (e.Message == Win32NativeMethods.WM_LBUTTONUP)
            {
                this.StopAdjustment();
            }
            else if (this._adjustmentRunning && (e.Message == Win32NativeMethods.WM_MOUSEMOVE))
            {
                // This lock does not wait, so moves that arrive while an earlier one is still
                // handled, including during its 100 ms sleep, are dropped.
                if (!Monitor.TryEnter(this._mouseHook)) // Does not block
                {
                    return;
                }
                try
                {
                    // If mouse already moved back
                    if (Win32NativeMethods.GetCursorPos(out var mousePoint))
                    {
                        // The move caused by snapping the cursor back lands on the start position
                        // and is skipped here.
                        if ((mousePoint.X == this._originalMouseX) && (mousePoint.Y == this._originalMouseY))
                        {
                            return;
                        }
                    }

                    // Difference
                    var velocityX = e.X - this._originalMouseX;
                    var velocityY = e.Y - this._originalMouseY;

                    // Half velocity
                    velocityY /= 2;

                    // For example, with a start of (500,300), a move to (510,305) gives X 10 and Y
                    // 5/2 = 2. A move to (510,301) gives Y 0 and is dropped, so purely horizontal
                    // movement fires nothing.
                    if (velocityY == 0)
                    {
                        return;
                    }

                    // Fire event
                    var handler = this.AdjustmentChanged;
                    if (handler != null)
                    {
                        Helpers.BeginInvoke(handler, this, new NativeBlockAdjustmentChangedEventArgs(this._deviceId, this._controlId, velocityX, velocityY));
                    }

                    // Reset position
                    Win32NativeMethods.SetCursorPos(this._originalMouseX, this._originalMouseY);

                    // Note: Mouse messages fires faster than Zalbevan can receive packets
                    System.Threading.Thread.Sleep(100);
                }
                finally
                {
                    // Runs on every exit from the try, including the early returns, so later moves
                    // are not locked out.
                    Monitor.Exit(this._mouseHook);
                }
            }
        }

        private void OnKeyboardEvent(Object sender, KeyboardHookKeyboardEventArgs e)
        {
            // Pressing Escape also ends the adjustment.
            if (e.IsPressed && (VirtualKeyCode.Escape == e.VirtualKeyCode))
            {
                this.StopAdjustment();
            }
        }

        // Docking

        public Boolean DockWindow(Int32 processId, NativeBlockEdge edge)
        {
            try
            {
                if (!this.TryGetProcesses(processId, out var processes))
                {
                    return false;
                }
                var result = false;
                foreach (var process in processes)
                {
                    var handle = process.GetMainWindowHandle();
                    if (IntPtr.Zero == handle)
                    {
                        Tracer.Trace($"No main window found for process ID {process.ProcessId} '{process.ProcessName}'");
                    }
                    else
                    {
                        var appBarWindow = AppBarWindow.GetOrCreate(handle);
                        // The cast between the two edge enums relies on their numeric values
                        // matching.
                        result = appBarWindow.Dock((AppBarEdge)edge);
                        Tracer.Trace($"Process ID {process.ProcessId} '{process.ProcessName}' docked on '{edge}': {result}");
                    }
                }
                // True once processes are found; each window's dock result is only traced, and an
                // exception returns false.
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Error docking process {processId} to {edge}");
                return false;
            }
        }
    }
}
