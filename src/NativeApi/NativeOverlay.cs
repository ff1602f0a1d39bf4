namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    using SkiaSharp;

    using Zalbevan.WinApi;

    /// <summary>
    /// Shows what OverlayBase draws in a layered, click-through, topmost window centred near the
    /// bottom of the primary screen. The window lives on its own message loop, made on first Show.
    /// </summary>
    public class NativeOverlay : OverlayBase, INativeOverlay
    {
        private readonly Win32MessageLoop _messageLoop = new Win32MessageLoop("Overlay");
        private OverlayWindow _window;

        public NativeOverlay()
            : base(new List<Byte[]>(), File.OpenRead(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "segoeui.ttf")), GetScaleFactor())
        {
        }

        public override void Show(String primaryText, Byte[] primaryIcon = null, String secondaryText = null, Int32 secondaryIconIndex = -1)
        {
            base.Show(primaryText, primaryIcon, secondaryText, secondaryIconIndex);

            // The layered window takes premultiplied BGRA, the layout SkiaSharp draws here.
            var info = new SKImageInfo((Int32)this.Size.Width, (Int32)this.Size.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
            this.Surface?.Dispose();
            this.Surface = SKSurface.Create(info);
            this.OnPaint();

            var bitmap = new Bitmap(info.Width, info.Height, PixelFormat.Format32bppPArgb);
            var bits = bitmap.LockBits(new Rectangle(0, 0, info.Width, info.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
            this.Surface.ReadPixels(info, bits.Scan0, bits.Stride, 0, 0);
            bitmap.UnlockBits(bits);

            lock (this._messageLoop)
            {
                if (!this._messageLoop.IsRunning)
                {
                    this._messageLoop.Start(() => this._window = new OverlayWindow(), () => this._window.Dispose());
                }
            }
            var opacity = (Byte)(this.Opacity * 255);
            this._window.BeginInvoke(new Action(() => this._window.ShowBitmap(bitmap, opacity)));
        }

        public override void Hide()
        {
            var window = this._window;
            window?.BeginInvoke(new Action(() => Win32NativeMethods.ShowWindow(window.Handle, Win32NativeMethods.SW_HIDE)));
        }

        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                this._messageLoop.Stop();
            }
            base.Dispose(disposing);
        }

        private static Single GetScaleFactor()
        {
            using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return graphics.DpiX / 96f;
            }
        }

        private sealed class OverlayWindow : Form
        {
            private const Int32 ULW_ALPHA = 0x02;
            private const Byte AC_SRC_ALPHA = 0x01;

            [StructLayout(LayoutKind.Sequential)]
            private struct BLENDFUNCTION
            {
                public Byte BlendOp;
                public Byte BlendFlags;
                public Byte SourceConstantAlpha;
                public Byte AlphaFormat;
            }

            [DllImport("user32.dll")]
            private static extern Boolean UpdateLayeredWindow(IntPtr hWnd, IntPtr hdcDst, ref Win32NativeMethods.POINT pptDst, ref Win32NativeMethods.POINT psize, IntPtr hdcSrc, ref Win32NativeMethods.POINT pptSrc, Int32 crKey, ref BLENDFUNCTION pblend, Int32 flags);

            [DllImport("user32.dll")]
            private static extern IntPtr GetDC(IntPtr hWnd);

            [DllImport("user32.dll")]
            private static extern Int32 ReleaseDC(IntPtr hWnd, IntPtr hdc);

            [DllImport("gdi32.dll")]
            private static extern IntPtr CreateCompatibleDC(IntPtr hdc);

            [DllImport("gdi32.dll")]
            private static extern Boolean DeleteDC(IntPtr hdc);

            [DllImport("gdi32.dll")]
            private static extern IntPtr SelectObject(IntPtr hdc, IntPtr gdiObject);

            [DllImport("gdi32.dll")]
            private static extern Boolean DeleteObject(IntPtr gdiObject);

            public OverlayWindow()
            {
                this.FormBorderStyle = FormBorderStyle.None;
                this.ShowInTaskbar = false;
                // Makes the handle now, on the overlay's thread, so BeginInvoke has a target.
                this.CreateHandle();
            }

            protected override CreateParams CreateParams
            {
                get
                {
                    var createParams = base.CreateParams;
                    createParams.ExStyle |= Win32NativeMethods.WS_EX_LAYERED | Win32NativeMethods.WS_EX_TRANSPARENT | Win32NativeMethods.WS_EX_TOPMOST | Win32NativeMethods.WS_EX_NOACTIVATE | Win32NativeMethods.WS_EX_TOOLWINDOW;
                    return createParams;
                }
            }

            /// <summary>
            /// Shows without taking the focus from the application the user works in.
            /// </summary>
            public void ShowBitmap(Bitmap bitmap, Byte opacity)
            {
                var area = Screen.PrimaryScreen.WorkingArea;
                var position = new Win32NativeMethods.POINT { X = area.Left + ((area.Width - bitmap.Width) / 2), Y = area.Bottom - bitmap.Height - (area.Height / 10) };
                var size = new Win32NativeMethods.POINT { X = bitmap.Width, Y = bitmap.Height };
                var source = new Win32NativeMethods.POINT();
                var blend = new BLENDFUNCTION { SourceConstantAlpha = opacity, AlphaFormat = AC_SRC_ALPHA };

                var screenDc = GetDC(IntPtr.Zero);
                var memoryDc = CreateCompatibleDC(screenDc);
                // A fully transparent background colour keeps the alpha channel in the handle.
                var bitmapHandle = bitmap.GetHbitmap(Color.FromArgb(0));
                var previous = SelectObject(memoryDc, bitmapHandle);
                UpdateLayeredWindow(this.Handle, screenDc, ref position, ref size, memoryDc, ref source, 0, ref blend, ULW_ALPHA);
                SelectObject(memoryDc, previous);
                DeleteObject(bitmapHandle);
                DeleteDC(memoryDc);
                ReleaseDC(IntPtr.Zero, screenDc);
                bitmap.Dispose();

                Win32NativeMethods.ShowWindow(this.Handle, Win32NativeMethods.SW_SHOWNOACTIVATE);
            }
        }
    }
}
