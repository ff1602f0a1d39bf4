namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Xunit;

    public class KeyboardTests
    {
        [Fact]
        public void ShortcutStringsBecomeKeysWithModifiers()
        {
            var nativeMethods = new RecordingNativeMethods();
            var keyboardApi = new KeyboardApi(nativeMethods);
            // Modifiers apply only to the key that follows them: S is sent with them, while
            // "{BRACE1}" (a "{") and "{F5}" are sent with 0.
            Assert.True(keyboardApi.SendShortcut("{CTRL}{SHIFT}S{BRACE1}{F5}"));
            Assert.Equal(new[] { "s 17", "{ 0", "F5 0" }, nativeMethods.Calls);

            // Parsing stops at the first error; what was sent stays sent.
            Assert.False(keyboardApi.SendShortcut("a{NOPE}b"));
            // A lone "}" fails before anything is sent, so the count stays at four.
            Assert.False(keyboardApi.SendShortcut("}"));
            // "a" follows the three calls of the first shortcut and is sent before "{NOPE}" fails.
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
            // The layout is switched before each send, but restored only once, after both sends.
            Assert.Equal(new[] { "layout 1031", "x 0", "layout 1031", "KeyY 4", "restore 1033" }, nativeMethods.Calls);
        }

        [Fact]
        public void KeyboardKeysParseFromTheirTextAndCharacters()
        {
            var key = new KeyboardKey(VirtualKeyCode.KeyA, ModifierKey.Command | ModifierKey.Shift);
            Assert.Equal("Command+Shift+KeyA", key.ToString());
            // ToString output parses back to an equal key.
            Assert.True(key == key.ToString().GetKeyboardKey());
            // An unknown modifier name gives null rather than a key.
            Assert.Null("Hyper+KeyA".GetKeyboardKey());
            // A character that needs Shift maps to its base key with Shift: '_' is Shift+Minus.
            Assert.True(new KeyboardKey(VirtualKeyCode.Minus, ModifierKey.Shift) == '_'.GetKeyboardKey());
        }

        [Fact]
        public void CharacterParametersGoIntoSetsAndAreFoundAgain()
        {
            var parameters = new HashSet<ActionEditorKeyboardKeyParameter> { new ActionEditorKeyboardKeyParameter('a') };
            // Parse reads a hexadecimal character code, so "0061" is 'a'; the two parameters must
            // also hash equally to be found in the set.
            Assert.Contains(ActionEditorKeyboardKeyParameter.Parse("0061"), parameters);
        }
    }
}
