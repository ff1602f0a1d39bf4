/*
 * Sends keyboard shortcuts through an INativeMethods implementation and can switch to a requested
 * keyboard layout while they are sent, restoring the earlier layout after a half-second idle
 * delay. Each public send takes the shared lock and then creates a KeyboardLayoutIdSwitcher. Its
 * constructor changes the layout, and its Dispose restarts the restore timer. The timer fires
 * once; its handler switches back to the layout that was remembered on the first change. That
 * remembered id is kept until a restore happens, so a burst of sends with different layouts still
 * ends on the layout that was active before the burst.
 */
namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Timers;

    public sealed class KeyboardApi: IDisposable
    {
        private readonly INativeMethods _nativeMethods;
        /// <summary>
        /// One-shot 500 ms timer. Every send stops it, and the end of every send starts it again,
        /// so the restore runs only after 500 ms with no further send.
        /// </summary>
        private readonly Timer _timer;
        private readonly Object _lockObject = new Object();
        /// <summary>
        /// The flag and the id are set together, and only on the first successful change since the
        /// last restore. Later changes do not overwrite the id, so the layout active before the
        /// first change is the one restored; -1 means no id has been captured yet.
        /// </summary>
        private Boolean _restorePreviousNativeKeyboardLayout = false;
        private Int32 _previousNativeKeyboardLayoutId = -1;

        public KeyboardApi(INativeMethods nativeMethods)
        {
            _nativeMethods = nativeMethods;
            _timer = new Timer(500);
            // With AutoReset off, the timer raises Elapsed once for each start. The handler runs
            // on a thread-pool thread, which is why RestoreKeyboardLayout takes the lock too.
            _timer.AutoReset = false;
            _timer.Elapsed += (s, e) => RestoreKeyboardLayout();
        }

        public void Dispose()
        {
            _timer.Dispose();
        }

        public Boolean SendShortcut(Char c, ModifierKey modifierKeys, Int32 keyboardLayoutId = -1)
        {
            // The lock is a reentrant Monitor, so the switcher's calls into ChangeKeyboardLayout
            // and RestartTimer, which lock the same object, do not deadlock. The timer is
            // restarted before this lock is released.
            lock (_lockObject)
            {
                using (new KeyboardLayoutIdSwitcher(this, keyboardLayoutId))
                {
                    Tracer.Trace($"SendShortcut '{c}' {modifierKeys} {keyboardLayoutId}");
                    return _nativeMethods.SendKeyboardShortcut(c, modifierKeys, keyboardLayoutId);
                }
            }
        }

        public Boolean SendShortcut(VirtualKeyCode virtualKeyCode, ModifierKey modifierKeys, Int32 keyboardLayoutId = -1)
        {
            lock (_lockObject)
            {
                using (new KeyboardLayoutIdSwitcher(this, keyboardLayoutId))
                {
                    Tracer.Trace($"SendShortcut '{virtualKeyCode}' {modifierKeys} {keyboardLayoutId}");
                    return _nativeMethods.SendKeyboardShortcut(virtualKeyCode, modifierKeys, keyboardLayoutId);
                }
            }
        }

        /// <summary>
        /// Plain characters are sent one at a time, lowercased. Text inside braces is a keyword: a
        /// KeyboardShortcutSymbol name sends that key, a KeyboardShortcutModifier name adds a
        /// pending modifier for the next key, and BRACE1/BRACE2 send literal braces. The method
        /// returns true at the end of input and false on a nested '{', a stray '}' or an unknown
        /// keyword. Keys sent before such an error have already been sent, and an unclosed '{' at
        /// the end is dropped and still returns true.
        /// </summary>
        public Boolean SendShortcut(String input, Int32 keyboardLayoutId = -1)
        {
            // This check runs before the lock is taken, so null or empty input never touches the
            // layout or the timer.
            if (String.IsNullOrEmpty(input))
            {
                Tracer.Warning("Input string is null or empty");
                return false;
            }

            Tracer.Trace($"SendShortcut '{input}' {keyboardLayoutId}");

            lock (_lockObject)
            {
                using (new KeyboardLayoutIdSwitcher(this, keyboardLayoutId))
                {
                    // Zero-based position of the character just read; it is used only in warning
                    // messages.
                    var index = -1;
                    var parse = false;
                    var keyword = "";
                    var modifiers = ModifierKey.None;

                    // Sends one character with the modifiers gathered so far and then clears them,
                    // so a modifier applies only to the next key. The layout was already switched
                    // by the surrounding switcher, and the send result is ignored.
                    void SendChar(Char c)
                    {
                        c = c.ToLower();
                        _nativeMethods.SendKeyboardShortcut(c, modifiers);
                        modifiers = ModifierKey.None;
                    }

                    using (var reader = new StringReader(input))
                    {
                        while (true)
                        {
                            var i = reader.Read();
                            if (i < 0)
                            {
                                return true;
                            }

                            // The increment comes before use, so the first character gets index 0.
                            ++index;

                            var c = (Char)i;
                            if ('{' == c)
                            {
                                if (parse)
                                {
                                    Tracer.Warning($"Unexpected {{ at {index}");
                                    return false;
                                }
                                parse = true;
                                keyword = "";
                            }
                            else if ('}' == c)
                            {
                                if (parse == false)
                                {
                                    Tracer.Warning($"Unexpected }} at {index}");
                                    return false;
                                }
                                parse = false;

                                // Symbols are tried before modifiers, so a keyword that names both
                                // is sent as a key. The symbol's value is turned into a virtual
                                // key code through UInt16.
                                if (keyword.TryGetEnumValue(out KeyboardShortcutSymbol symbol))
                                {
                                    _nativeMethods.SendKeyboardShortcut((VirtualKeyCode)(UInt16)symbol, modifiers);
                                    modifiers = ModifierKey.None;
                                }
                                else
                                {
                                    // A result of None means the keyword did not name a modifier,
                                    // so it falls through to the brace keywords or the
                                    // unknown-keyword failure.
                                    var modifier = keyword.GetEnumValue(KeyboardShortcutModifier.None);
                                    if (modifier == KeyboardShortcutModifier.None)
                                    {
                                        if (keyword.EqualsNoCase("BRACE1"))
                                        {
                                            SendChar('{');
                                        }
                                        else if (keyword.EqualsNoCase("BRACE2"))
                                        {
                                            SendChar('}');
                                        }
                                        else
                                        {
                                            Tracer.Warning("Unknown keyword '" + keyword + "'");
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        // Modifiers accumulate, so two modifier keywords in a row
                                        // both apply to the following key.
                                        modifiers |= (ModifierKey)modifier;
                                    }
                                }
                            }
                            else
                            {
                                if (parse)
                                {
                                    // Every character between the braces, spaces included, becomes
                                    // part of the keyword.
                                    keyword += c.ToString();
                                }
                                else
                                {
                                    SendChar(c);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The timer is stopped first so that a pending restore cannot fire while a send is in
        /// progress. An id of -1 keeps the current layout, and only a successful change records the
        /// previous layout.
        /// </summary>
        private void ChangeKeyboardLayout(Int32 keyboardLayoutId)
        {
            lock (_lockObject)
            {
                _timer.Enabled = false;

                if (-1 == keyboardLayoutId)
                {
                    // Do nothing
                    return;
                }

                if (_nativeMethods.TryChangeKeyboardLayout(keyboardLayoutId, out var previousKeyboardLayoutId))
                {
                    if (_restorePreviousNativeKeyboardLayout == false)
                    {
                        _previousNativeKeyboardLayoutId = previousKeyboardLayoutId;
                        _restorePreviousNativeKeyboardLayout = true;
                    }
                }
            }
        }

        /// <summary>
        /// Stopping and then starting the timer begins the full 500 ms interval again. It starts
        /// only when a restore is pending.
        /// </summary>
        private void RestartTimer()
        {
            lock (_lockObject)
            {
                _timer.Enabled = false;

                if (_restorePreviousNativeKeyboardLayout)
                {
                    _timer.Enabled = true;
                }
            }
        }

        private void RestoreKeyboardLayout()
        {
            lock (_lockObject)
            {
                _timer.Enabled = false;

                // Clearing the flag lets the next layout change capture a fresh previous id.
                if (_restorePreviousNativeKeyboardLayout)
                {
                    _nativeMethods.ChangeNativeKeyboardLayout(_previousNativeKeyboardLayoutId);
                    _restorePreviousNativeKeyboardLayout = false;
                }
            }
        }

        /// <summary>
        /// Created with a using statement, it changes the layout on construction and schedules the
        /// restore on disposal. This pairs the two steps even when the send throws.
        /// </summary>
        private sealed class KeyboardLayoutIdSwitcher: IDisposable
        {
            private readonly KeyboardApi _keyboardApi;

            public KeyboardLayoutIdSwitcher(KeyboardApi keyboardApi, Int32 keyboardLayoutId)
            {
                _keyboardApi = keyboardApi;
                _keyboardApi.ChangeKeyboardLayout(keyboardLayoutId);
            }

            public void Dispose()
            {
                _keyboardApi.RestartTimer();
            }
        }
    }
}
