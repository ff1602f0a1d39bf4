namespace Zalbevan
{
    using System;

    /// <summary>
    /// Process starts and exits come from the process watcher; activations from foreground
    /// changes, named as the watcher knows the process.
    /// </summary>
    public class NativeProcessEvents : INativeProcessEvents
    {
        private readonly Win32ProcessWatcher _processWatcher = new Win32ProcessWatcher();
        private readonly ForegroundWatcher _foregroundWatcher = new ForegroundWatcher();

        public event EventHandler<NativeProcessEventArgs> ProcessStarted;
        public event EventHandler<NativeProcessEventArgs> ProcessExited;
        public event EventHandler<NativeProcessEventArgs> ProcessActivated;

        public NativeProcessEvents()
        {
            this._processWatcher.ProcessStarted += (s, e) => this.ProcessStarted?.Invoke(this, CreateEventArgs(e.Process));
            this._processWatcher.ProcessExited += (s, e) => this.ProcessExited?.Invoke(this, CreateEventArgs(e.Process));
            this._foregroundWatcher.ForegroundChanged += this.OnForegroundChanged;
        }

        public void Start()
        {
            this._processWatcher.Start();
            this._foregroundWatcher.Start();
        }

        public void Stop()
        {
            this._foregroundWatcher.Stop();
            this._processWatcher.Stop();
        }

        private void OnForegroundChanged(Object sender, ForegroundWatcherEventArgs e)
        {
            // A process started since the watcher's last scan is found by the scan that
            // TryGetProcess makes on a miss.
            if (this._processWatcher.TryGetProcess(e.ProcessId, out var process))
            {
                this.ProcessActivated?.Invoke(this, CreateEventArgs(process));
            }
        }

        // The adjusted name (swriter for a LibreOffice Writer window...) is what client
        // applications match.
        private static NativeProcessEventArgs CreateEventArgs(Win32Process process)
            => new NativeProcessEventArgs(process.ProcessId, process.ProcessParentId, process.ProcessFilePath, process.GetProcessName());
    }
}
