namespace Zalbevan.LogCollector
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Centers the message box shown inside its using block on the owner form. The move is posted
    /// to the owner's message queue, so it runs once the message box's modal loop is pumping.
    /// </summary>
    internal sealed class CenterDialogBox : IDisposable
    {
        private readonly Form _owner;

        private Boolean _isDisposed = false;

        public CenterDialogBox(Form owner)
        {
            this._owner = owner;
            // BeginInvoke needs the owner's handle to exist already. The posted call waits for the
            // next message pump, which the message box's modal loop provides.
            this._owner.BeginInvoke(new MethodInvoker(this.Center));
        }

        public void Dispose()
        {
            // This only sets a flag. A Center call still queued after the box has closed then does
            // nothing.
            this._isDisposed = true;
        }

        private void Center()
        {
            if (this._isDisposed)
            {
                return;
            }

            if (Helpers.IsWindows())
            {
                // The Windows message box is a native dialog of this thread, not a Form.
                EnumThreadWindows(GetCurrentThreadId(), this.CenterNativeDialog, IntPtr.Zero);
            }
            else
            {
                // Mono draws the message box as a Form of its own.
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(form => form != this._owner);
                if (dialog != null)
                {
                    dialog.Location = this.GetCenteredLocation(dialog.Size);
                }
            }
        }

        private Boolean CenterNativeDialog(IntPtr windowHandle, IntPtr parameter)
        {
            var className = new StringBuilder(16);
            GetClassName(windowHandle, className, className.Capacity);
            // Only a window of the standard dialog class is moved; returning true goes on to the
            // thread's next window.
            if (className.ToString() != "#32770")
            {
                return true;
            }

            GetWindowRect(windowHandle, out var rect);
            var size = new Size(rect.Right - rect.Left, rect.Bottom - rect.Top);
            var location = this.GetCenteredLocation(size);
            MoveWindow(windowHandle, location.X, location.Y, size.Width, size.Height, true);
            // False stops the enumeration, so only the first dialog found is centered.
            return false;
        }

        private Point GetCenteredLocation(Size size)
        {
            var bounds = this._owner.Bounds;
            // An owner at 100,100 sized 800x600 and a 300x200 box give 350,300. A box larger than
            // the owner lands left of or above it.
            return new Point(bounds.Left + ((bounds.Width - size.Width) / 2), bounds.Top + ((bounds.Height - size.Height) / 2));
        }

        private delegate Boolean EnumThreadWindowsCallback(IntPtr windowHandle, IntPtr parameter);

        [StructLayout(LayoutKind.Sequential)]
        private struct Rect
        {
            public Int32 Left;
            public Int32 Top;
            public Int32 Right;
            public Int32 Bottom;
        }

        [DllImport("kernel32.dll")]
        private static extern Int32 GetCurrentThreadId();

        [DllImport("user32.dll")]
        private static extern Boolean EnumThreadWindows(Int32 threadId, EnumThreadWindowsCallback callback, IntPtr parameter);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern Int32 GetClassName(IntPtr windowHandle, StringBuilder className, Int32 maxCount);

        [DllImport("user32.dll")]
        private static extern Boolean GetWindowRect(IntPtr windowHandle, out Rect rect);

        [DllImport("user32.dll")]
        private static extern Boolean MoveWindow(IntPtr windowHandle, Int32 x, Int32 y, Int32 width, Int32 height, Boolean repaint);
    }
}
