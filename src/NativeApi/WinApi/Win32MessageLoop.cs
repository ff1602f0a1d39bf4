namespace Zalbevan.WinApi
{
    using System;
    using System.Threading;

    /// <summary>
    /// A background thread with its own message loop. Low-level hooks, WinEvent hooks and
    /// message-only windows deliver their callbacks through the loop of the thread that set them
    /// up, so each of them runs on one of these.
    /// </summary>
    internal sealed class Win32MessageLoop
    {
        private readonly String _name;
        private Thread _thread;
        private UInt32 _threadId;

        public Win32MessageLoop(String name) => this._name = name;

        public Boolean IsRunning => this._thread != null;

        /// <summary>
        /// Runs setUp on the new thread and waits for it; tearDown runs on that thread once the
        /// loop ends.
        /// </summary>
        public void Start(Action setUp, Action tearDown)
        {
            if (this._thread != null)
            {
                return;
            }

            using (var started = new ManualResetEventSlim())
            {
                this._thread = new Thread(() =>
                {
                    this._threadId = Win32NativeMethods.GetCurrentThreadId();
                    // Peeking once creates the thread's message queue, so a Stop that comes right
                    // after Start is not lost.
                    Win32NativeMethods.PeekMessage(out var msg, IntPtr.Zero, 0, 0, 0);
                    try
                    {
                        setUp();
                    }
                    finally
                    {
                        started.Set();
                    }

                    while (Win32NativeMethods.GetMessage(out msg, IntPtr.Zero, 0, 0) > 0)
                    {
                        Win32NativeMethods.TranslateMessage(ref msg);
                        Win32NativeMethods.DispatchMessage(ref msg);
                    }

                    tearDown();
                })
                { IsBackground = true, Name = this._name };
                this._thread.SetApartmentState(ApartmentState.STA);
                this._thread.Start();
                started.Wait();
            }
        }

        public void Stop()
        {
            if (this._thread == null)
            {
                return;
            }

            Win32NativeMethods.PostThreadMessage(this._threadId, Win32NativeMethods.WM_QUIT, IntPtr.Zero, IntPtr.Zero);
            // A hook callback may stop its own loop (NativeBlock does on button release); that
            // thread ends once the callback returns.
            if (Thread.CurrentThread != this._thread)
            {
                this._thread.Join(1000);
            }
            this._thread = null;
        }
    }
}
