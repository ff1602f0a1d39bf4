namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Xunit;

    public class KeyboardTests
    {
        /// <summary>
        /// Records what KeyboardApi asks of the native layer.
        /// </summary>
        private class RecordingNativeMethods : INativeMethods
        {
            public List<String> Calls { get; } = new List<String>();

            public Boolean SendKeyboardShortcut(Char c, ModifierKey modifierKeys, Int32 keyboardLayoutId = -1) => this.Record($"{c} {(Int32)modifierKeys}");
            public Boolean SendKeyboardShortcut(VirtualKeyCode virtualKeyCode, ModifierKey modifierKeys, Int32 keyboardLayoutId = -1) => this.Record($"{virtualKeyCode} {(Int32)modifierKeys}");
            public Boolean TryChangeKeyboardLayout(Int32 keyboardLayoutId, out Int32 previousKeyboardLayoutId)
            {
                previousKeyboardLayoutId = 1033;
                return this.Record($"layout {keyboardLayoutId}");
            }
            public void ChangeNativeKeyboardLayout(Int32 keyboardLayoutId) => this.Record($"restore {keyboardLayoutId}");
            public Int32 GetProcessId(String processName) => -1;
            public String GetActiveProcessName() => null;
            public String[] GetRunningProcessNames() => Array.Empty<String>();
            public void ActivateProcess(Int32 processId) { }
            public Boolean ExitProcess(Int32 processId, Int32 timeoutInMilliseconds) => true;
            public Int32[] GetProcessPorts(Int32 processId) => Array.Empty<Int32>();
            public void MouseClick(MouseButton button) { }
            public void MouseDoubleClick(MouseButton button) { }
            public void MouseMove(Int32 deltaX, Int32 deltaY) { }
            public void MouseWheelMove(Int32 clicks) { }

            private Boolean Record(String call)
            {
                lock (this.Calls)
                {
                    this.Calls.Add(call);
                }
                return true;
            }
        }

        [Fact]
        public void ShortcutStringsBecomeKeysWithModifiers()
        {
            var nativeMethods = new RecordingNativeMethods();
            var keyboardApi = new KeyboardApi(nativeMethods);
            Assert.True(keyboardApi.SendShortcut("{CTRL}{SHIFT}S{BRACE1}{F5}"));
            Assert.Equal(new[] { "s 17", "{ 0", "F5 0" }, nativeMethods.Calls);

            // Parsing stops at the first error; what was sent stays sent.
            Assert.False(keyboardApi.SendShortcut("a{NOPE}b"));
            Assert.False(keyboardApi.SendShortcut("}"));
            Assert.Equal("a 0", nativeMethods.Calls[3]);
            Assert.Equal(4, nativeMethods.Calls.Count);
        }

        [Fact]
        public void LayoutIsSwitchedForASendAndRestoredAfterwards()
        {
            var nativeMethods = new RecordingNativeMethods();
            var keyboardApi = new KeyboardApi(nativeMethods);
            keyboardApi.SendShortcut('x', ModifierKey.None, 1031);
            keyboardApi.SendShortcut(VirtualKeyCode.KeyY, ModifierKey.Alt, 1031);
            // The previous layout comes back 500 ms after the last send.
            for (var i = 0; i < 50 && nativeMethods.Calls.Count < 5; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(new[] { "layout 1031", "x 0", "layout 1031", "KeyY 4", "restore 1033" }, nativeMethods.Calls);
        }

        [Fact]
        public void KeyboardKeysParseFromTheirTextAndCharacters()
        {
            var key = new KeyboardKey(VirtualKeyCode.KeyA, ModifierKey.Command | ModifierKey.Shift);
            Assert.Equal("Command+Shift+KeyA", key.ToString());
            Assert.True(key == key.ToString().GetKeyboardKey());
            Assert.Null("Hyper+KeyA".GetKeyboardKey());
            Assert.True(new KeyboardKey(VirtualKeyCode.Minus, ModifierKey.Shift) == '_'.GetKeyboardKey());
        }
    }
}
