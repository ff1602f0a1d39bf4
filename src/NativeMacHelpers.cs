/*
 * Helpers for macOS native calls. They build Objective-C NSArray objects from managed strings or
 * pointer arrays through the ObjC messaging wrapper, and they check whether a TCP port can be
 * bound using CoreFoundation sockets. GetOrCheckTcpPort builds a sockaddr_in, wraps its bytes in
 * CFData, binds a CFSocket to it and reads the bound port back. It then tears everything down in
 * finally. InteropNativeMethods holds the CoreFoundation and libc imports plus constants, enums
 * and structs that mirror their native layouts.
 */
namespace Zalbevan
{
    using System;
    using System.Linq;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;

    internal static partial class NativeMacHelpers
    {
        public static IntPtr ToNSString(String str)
        {
            var ptr = IntPtr.Zero;
            // Returns a zero pointer when the conversion fails.
            return TryGetNSString(str, out ptr) ? ptr : IntPtr.Zero;
        }

        public static IntPtr ToNSArray(IntPtr[] items)
        {
            var ptr = IntPtr.Zero;
            return TryGetNSArray(items, out ptr) ? ptr : IntPtr.Zero;
        }

        public static Boolean TryGetNSArray(IntPtr[] items, out IntPtr result)
        {
            result = IntPtr.Zero;
            if (items == null)
            {
                return false;
            }

            // arrayWithObjects:count: reads count consecutive object pointers from this unmanaged
            // buffer. The buffer is only read during the message, so it is freed right after. An
            // empty input allocates zero bytes and sends a count of 0.
            var ptr = Marshal.AllocHGlobal(items.Length * IntPtr.Size);
            for (var i = 0; i < items.Length; i++)
            {
                Marshal.WriteIntPtr(ptr, i * IntPtr.Size, items[i]);
            }

            var array = ObjC.MessageSendIntPtr(ObjC.GetClass("NSArray"), "arrayWithObjects:count:", ptr, items.Length);
            Marshal.FreeHGlobal(ptr);

            result = array;
            return true;
        }

        public static IntPtr ToNSArray(String[] items)
        {
            var ptr = IntPtr.Zero;
            return TryGetNSArray(items, out ptr) ? ptr : IntPtr.Zero;
        }

        public static Boolean TryGetNSArray(String[] items, out IntPtr result)
        {
            // Each string is converted to an NSString first. A string that fails to convert
            // becomes a zero entry through ToNSString. A null input array stays null, so the
            // pointer overload returns false with a zero result.
            return TryGetNSArray(items?.Select(s => ToNSString(s)).ToArray(), out result);
        }

        /// <summary>
        /// Checks the availability of the given port for binding
        /// </summary>
        /// <returns>0 indicates the port is in use or not available, or an invalid port was provided</returns>
        public static UInt16 GetOrCheckTcpPort(UInt16 port)
        {
            // All four handles start at zero, so the finally block releases only what was actually
            // created before an early return or exception.
            var socket = IntPtr.Zero;
            var sockaddr = IntPtr.Zero;
            var data = IntPtr.Zero;
            var socketData = IntPtr.Zero;

            try
            {
                // sin_port must hold network (big-endian) byte order. For port 8080 (0x1F90),
                // GetBytes yields 90 1F on a little-endian host. Reversing gives 1F 90, which
                // ToUInt16 reads as 0x901F, whose bytes in memory are 1F 90 as required.
                var portBytes = BitConverter.IsLittleEndian ? BitConverter.GetBytes(port).Reverse().ToArray() : BitConverter.GetBytes(port);

                // Creates an IPv4 TCP stream socket with no callout or context.
                socket = InteropNativeMethods.CFSocketCreate(IntPtr.Zero, InteropNativeMethods.AF_INET, InteropNativeMethods.SOCK_STREAM, InteropNativeMethods.IPPROTO_TCP, InteropNativeMethods.CFSocketCallBackType.DataCallBack, IntPtr.Zero, IntPtr.Zero);
                // sin_len is the struct's marshalled size, and INADDR_ANY binds on every
                // interface. A port of 0 lets the OS choose one, which is why the bound port is
                // read back after binding.
                var structAddress = new InteropNativeMethods.sockaddr_in
                {
                    sin_len = (Byte)Marshal.SizeOf<InteropNativeMethods.sockaddr_in>(),
                    sin_family = InteropNativeMethods.AF_INET,
                    sin_port = BitConverter.ToUInt16(portBytes, 0),
                    sin_addr = new InteropNativeMethods.in_addr { s_addr = InteropNativeMethods.INADDR_ANY },
                    sin_zero = new Byte[8]
                };

                // The struct is marshalled into unmanaged memory and copied into a byte array, so
                // the CFData holds the exact native byte layout.
                var arrayAddress = new Byte[Marshal.SizeOf<InteropNativeMethods.sockaddr_in>()];
                sockaddr = Marshal.AllocHGlobal(arrayAddress.Length);
                Marshal.StructureToPtr(structAddress, sockaddr, false);
                Marshal.Copy(sockaddr, arrayAddress, 0, arrayAddress.Length);

                // The array is pinned while CFDataCreate copies it, so a collection cannot move it.
                var pinned = GCHandle.Alloc(arrayAddress, GCHandleType.Pinned);
                data = InteropNativeMethods.CFDataCreate(IntPtr.Zero, pinned.AddrOfPinnedObject(), (IntPtr)arrayAddress.Length);
                pinned.Free();
                // CFSocketSetAddress performs the bind. Any result other than Success, such as a
                // port already in use, gives 0.
                var bindResult = InteropNativeMethods.CFSocketSetAddress(socket, data);
                if (bindResult != InteropNativeMethods.CFSocketError.Success)
                {
                    Tracer.Trace($"Port is not available due to '{bindResult.GetDisplayName()}': {port}");
                    return 0x0;
                }

                // Get actual port assigned by OS
                socketData = InteropNativeMethods.CFSocketCopyAddress(socket);
                var addressPtr = InteropNativeMethods.CFDataGetBytePtr(socketData);
                // In sockaddr_in, sin_len and sin_family take bytes 0 and 1, so the big-endian
                // port sits at bytes 2 and 3. For example, bytes 1F 90 become 90 1F after
                // reversing, which reads as 0x1F90, or 8080.
                var offset = 2;
                var portData = new Byte[2];
                Marshal.Copy(addressPtr + offset, portData, 0, 2);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(portData);
                }

                var actualPort = BitConverter.ToUInt16(portData, 0);
                Tracer.Trace($"Port is available: {actualPort}");

                return actualPort;
            }
            catch (Exception e)
            {
                Tracer.Warning(e, $"Failed to get or check tcp port {port}");
                return 0x0;
            }
            finally
            {
                // Runs on every exit, including the early 0 returns and exceptions. The native
                // descriptor is fetched before the socket is invalidated and closed, and only then
                // is the CFSocket reference released. Invalidating leaves the descriptor open, so
                // only the close below closes it.
                if (socket != IntPtr.Zero)
                {
                    var native = InteropNativeMethods.CFSocketGetNative(socket);
                    InteropNativeMethods.CFSocketSetSocketFlags(socket, InteropNativeMethods.CFSocketGetSocketFlags(socket) & ~InteropNativeMethods.CFSocketFlags.kCFSocketCloseOnInvalidate);
                    InteropNativeMethods.CFSocketInvalidate(socket);
                    InteropNativeMethods.close(native);
                    InteropNativeMethods.CFRelease(socket);
                }

                if (sockaddr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(sockaddr);
                }

                if (data != IntPtr.Zero)
                {
                    InteropNativeMethods.CFRelease(data);
                }

                if (socketData != IntPtr.Zero)
                {
                    InteropNativeMethods.CFRelease(socketData);
                }
            }
        }

        /// <summary>
        /// P/Invoke declarations for CoreFoundation, loaded by framework path, and for close from
        /// libc. The constants are the usual BSD socket values.
        /// </summary>
        public static class InteropNativeMethods
        {
            private const String CoreFoundationLibrary = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
            private const String CLibrary = "libc";

            public const Int32 AF_INET = 2;
            public const Int32 SOCK_STREAM = 1;
            public const Int32 IPPROTO_TCP = 6;
            public const UInt32 INADDR_ANY = 0;

            [System.Runtime.InteropServices.DllImport(CoreFoundationLibrary)]
            public static extern IntPtr CFDataCreate(IntPtr allocator, IntPtr bytes, IntPtr length);

            [System.Runtime.InteropServices.DllImport(CoreFoundationLibrary)]
            public static extern IntPtr CFSocketCreate(IntPtr allocator, Int32 protocolFamily, Int32 socketType, Int32 protocol, CFSocketCallBackType callbackType, IntPtr callout, IntPtr context);

            [System.Runtime.InteropServices.DllImport(CoreFoundationLibrary)]
            public static extern CFSocketError CFSocketSetAddress(IntPtr s, IntPtr addr);

            [System.Runtime.InteropServices.DllImport(CoreFoundationLibrary)]
            public static extern CFSocketFlags CFSocketGetSocketFlags(IntPtr s);

            [System.Runtime.InteropServices.DllImport(CoreFoundationLibrary)]
            public static extern void CFSocketSetSocketFlags(IntPtr s, CFSocketFlags flags);

            [System.Runtime.InteropServices.DllImport(CoreFoundationLibrary)]
            public static extern void CFSocketInvalidate(IntPtr s);

            [System.Runtime.InteropServices.DllImport(CoreFoundationLibrary)]
            public static extern IntPtr CFSocketGetNative(IntPtr s);

            [System.Runtime.InteropServices.DllImport(CoreFoundationLibrary)]
            public static extern IntPtr CFSocketCopyAddress(IntPtr s);

            [System.Runtime.InteropServices.DllImport(CoreFoundationLibrary)]
            public static extern IntPtr CFDataGetBytePtr(IntPtr theData);

            [System.Runtime.InteropServices.DllImport(CoreFoundationLibrary)]
            public static extern void CFRelease(IntPtr cf);

            /// <summary>
            /// Closes the native descriptor returned by CFSocketGetNative.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(CLibrary)]
            public static extern IntPtr close(IntPtr fd);

            public enum CFSocketCallBackType
            {
                ReadCallBack = 1,
                AcceptCallBack = 2,
                DataCallBack = 3,
                ConnectCallBack = 4,
                WriteCallBack = 8
            }

            /// <summary>
            /// Success is the only value that GetOrCheckTcpPort accepts as a successful bind.
            /// </summary>
            public enum CFSocketError
            {
                Timeout = -2,
                Error = -1,
                Success = 0
            }

            // CFOptionFlags: an unsigned long, 64 bits on macOS.
            public enum CFSocketFlags : UInt64
            {
                kCFSocketAutomaticallyReenableReadCallBack = 1,
                kCFSocketAutomaticallyReenableAcceptCallBack = 2,
                kCFSocketAutomaticallyReenableDataCallBack = 3,
                kCFSocketAutomaticallyReenableWriteCallBack = 8,
                kCFSocketLeaveErrors = 64,
                kCFSocketCloseOnInvalidate = 128
            }

            public struct in_addr
            {
                public UInt32 s_addr;
            }

            /// <summary>
            /// Field order and sizes follow BSD sockaddr_in: a 1-byte length, a 1-byte family, a
            /// 2-byte port, a 4-byte address and 8 padding bytes, 16 in total. The ByValArray
            /// attribute inlines those 8 bytes instead of marshalling a pointer.
            /// </summary>
            public struct sockaddr_in
            {
                public Byte sin_len;
                public Byte sin_family;
                public UInt16 sin_port;
                public in_addr sin_addr;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
                public Byte[] sin_zero;
            };
        }
    }
}
