/*
 * Converts between text, characters and keyboard values: strings are parsed into VirtualKeyCode,
 * ModifierKey and KeyboardKey values, and modifier flag sets are turned back into '+'-joined
 * strings. The wording and order of those strings depend on whether Helpers.IsWindows reports
 * Windows. Single characters map to a key plus Shift on a US layout. TryParseKeyboardKey builds on
 * TryParseModifierKey and TryParseVirtualKeyCode, and the Get* wrappers fall back to None or null
 * where the TryParse form fails. Further helpers classify virtual key codes, and KeyboardShortcut
 * holds one of three shortcut shapes and can check its character or key form.
 */
namespace Zalbevan
{
    using System;
    using System.Diagnostics;

    public static class KeyboardExtensions
    {
        // MARK: VirtualKeyCode

        public static VirtualKeyCode GetVirtualKeyCode(this String @string)
        {
            // A failed parse also yields VirtualKeyCode.None, so callers that must tell a failure
            // from a parsed None should call TryParseVirtualKeyCode instead.
            return TryParseVirtualKeyCode(@string, out var virtualKeyCode) ? virtualKeyCode : VirtualKeyCode.None;
        }

        public static Boolean TryParseVirtualKeyCode(this String @string, out VirtualKeyCode virtualKeyCode)
        {
            // XXX: Windows XML serialization apparently supports "equal" for "Equals", while macOS does not, so let's support both
            if (@string.EqualsNoCase("equal"))
            {
                // The alias is checked before the general lookup, so "equal" maps to Equals
                // whatever TryGetEnumValue would make of it.
                virtualKeyCode = VirtualKeyCode.Equals;
                return true;
            }
            if (@string.TryGetEnumValue(out virtualKeyCode))
            {
                return true;
            }

            // The out value is reset to None on failure, so a failed call reports None whatever
            // the lookup left in it.
            virtualKeyCode = VirtualKeyCode.None;
            return false;
        }

        public static ModifierKey GetModifierKey(this String @string)
        {
            // As with GetVirtualKeyCode, a failed parse and a parsed None both come back as
            // ModifierKey.None.
            return TryParseModifierKey(@string, out var modifierKeyEnum) ? modifierKeyEnum : ModifierKey.None;
        }

        public static Boolean TryParseModifierKey(this String @string, out ModifierKey modifierKey)
        {
            // Modifier names have no aliases; the string goes straight to the enum lookup.
            if (@string.TryGetEnumValue(out modifierKey))
            {
                return true;
            }

            modifierKey = ModifierKey.None;
            return false;
        }

        // MARK: ModifierKey

        public static String GetString(this ModifierKey modifierKey)
        {
            // Builds a '+'-joined list of flag names in a fixed order per platform, and an empty
            // flag set yields an empty string; on Windows, ControlOrCommand|Shift gives
            // "ControlOrCommand+Shift".
            var modifiers = "";
            // Appends the name only when the flag is set, and returns whether it did so that the
            // caller can fall back to another flag.
            Boolean AddFlag(ModifierKey flag, String flagDisplayName)
            {
                if (modifierKey.HasFlag(flag))
                {
                    if (modifiers.Length > 0)
                    {
                        modifiers += "+";
                    }
                    modifiers += flagDisplayName;
                    return true;
                }
                return false;
            }

            if (Helpers.IsWindows())
            {
                AddFlag(ModifierKey.Windows, "Windows");
                // Control is written only when ControlOrCommand is absent, so a set holding both
                // yields only "ControlOrCommand".
                if (!AddFlag(ModifierKey.ControlOrCommand, "ControlOrCommand"))
                {
                    AddFlag(ModifierKey.Control, "Control");
                }
                AddFlag(ModifierKey.Alt, "AltOrOption");
                AddFlag(ModifierKey.Shift, "Shift");
            }
            else
            {
                // Off Windows the Windows flag is named "Command" and is written only when
                // ControlOrCommand is absent, while Control is written whenever set;
                // Windows|Control gives "Command+Control".
                if (!AddFlag(ModifierKey.ControlOrCommand, "ControlOrCommand"))
                {
                    AddFlag(ModifierKey.Windows, "Command");
                }
                AddFlag(ModifierKey.Control, "Control");
                AddFlag(ModifierKey.Alt, "AltOrOption");
                AddFlag(ModifierKey.Shift, "Shift");
            }

            return modifiers;
        }

        public static String GetDisplayName(this ModifierKey modifierKey)
        {
            // Builds the short label for display, where flags that share a label collapse into
            // one: on Windows, Control|ControlOrCommand gives just "Ctrl", unlike GetString.
            var modifiers = "";

            void AddFlag(String modifier)
            {
                if (modifiers.Length > 0)
                {
                    modifiers += "+";
                }
                modifiers += modifier;
            }

            if (Helpers.IsWindows())
            {
                if (modifierKey.HasFlag(ModifierKey.Windows))
                {
                    AddFlag("Win");
                }
                // ControlOrCommand shows as Ctrl here, the same as plain Control.
                if (modifierKey.HasFlag(ModifierKey.Control) || modifierKey.HasFlag(ModifierKey.ControlOrCommand))
                {
                    AddFlag("Ctrl");
                }
                if (modifierKey.HasFlag(ModifierKey.Alt) || modifierKey.HasFlag(ModifierKey.Alt))
                {
                    AddFlag("Alt");
                }
                if (modifierKey.HasFlag(ModifierKey.Shift))
                {
                    AddFlag("Shift");
                }
            }
            else
            {
                // Off Windows both the Windows flag and ControlOrCommand show as Cmd, while
                // Control keeps Ctrl; the order is Cmd, Opt, Ctrl, Shift, so
                // ControlOrCommand|Shift gives "Cmd+Shift".
                if (modifierKey.HasFlag(ModifierKey.Windows) || modifierKey.HasFlag(ModifierKey.ControlOrCommand))
                {
                    AddFlag("Cmd");
                }
                if (modifierKey.HasFlag(ModifierKey.Alt) || modifierKey.HasFlag(ModifierKey.Alt))
                {
                    AddFlag("Opt");
                }
                if (modifierKey.HasFlag(ModifierKey.Control))
                {
                    AddFlag("Ctrl");
                }
                if (modifierKey.HasFlag(ModifierKey.Shift))
                {
                    AddFlag("Shift");
                }
            }

            return modifiers;
        }

        // MARK: KeyboardKey

        public static KeyboardKey GetKeyboardKey(this String @string)
        {
            // Returns null rather than throwing when the text does not parse; TryParseKeyboardKey
            // has already logged the reason.
            return TryParseKeyboardKey(@string, out var keyboardKey) ? keyboardKey : null;
        }

        public static Boolean TryParseKeyboardKey(this String @string, out KeyboardKey keyboardKey)
        {
            // Set first so that every early return leaves null in the out value.
            keyboardKey = null;
            // Every token but the last is a modifier and the last is the key, so
            // "Control+Shift+KeyA" gives Control|Shift with KeyA, and a single token is read as
            // the key alone.
            var components = @string.SplitCsv('+');
            var modifierKey = ModifierKey.None;
            for (var i = 0; i < components.Length - 1; i++)
            {
                if (!TryParseModifierKey(components[i], out var parsedModifierKey))
                {
                    Tracer.Error($"Unknown modifier key '{components[i]}'");
                    return false;
                }
                // Modifiers are ORed together, so repeating one adds nothing.
                modifierKey |= parsedModifierKey;
            }
            // An unknown key fails the whole parse even when every modifier was valid.
            if (!TryParseVirtualKeyCode(components[components.Length - 1], out var virtualKeyCode))
            {
                Tracer.Error($"Unknown virtual key code '{components[components.Length - 1]}'");
                return false;
            }
            keyboardKey = new KeyboardKey(virtualKeyCode, modifierKey);
            return true;
        }

        // This conversion is cheap and dirty, follows the US standard keyboard layout
        public static KeyboardKey GetKeyboardKey(this Char c, ModifierKey modifier = ModifierKey.None)
        {
            // Characters outside the table leave the key as None; the method logs an error but
            // still returns a KeyboardKey, so callers can test the result's code with IsNone.
            var virtualKeyCode = VirtualKeyCode.None;
            var modifierKey = ModifierKey.None;
            // Lower-casing first means 'A' maps to KeyA with no Shift added, while the shifted
            // punctuation cases below add Shift themselves.
            switch (Char.ToLowerInvariant(c))
            {
                case '0': virtualKeyCode = VirtualKeyCode.Key0; break;
                case '1': virtualKeyCode = VirtualKeyCode.Key1; break;
                case '2': virtualKeyCode = VirtualKeyCode.Key2; break;
                case '3': virtualKeyCode = VirtualKeyCode.Key3; break;
                case '4': virtualKeyCode = VirtualKeyCode.Key4; break;
                case '5': virtualKeyCode = VirtualKeyCode.Key5; break;
                case '6': virtualKeyCode = VirtualKeyCode.Key6; break;
                case '7': virtualKeyCode = VirtualKeyCode.Key7; break;
                case '8': virtualKeyCode = VirtualKeyCode.Key8; break;
                case '9': virtualKeyCode = VirtualKeyCode.Key9; break;

                case 'a': virtualKeyCode = VirtualKeyCode.KeyA; break;
                case 'b': virtualKeyCode = VirtualKeyCode.KeyB; break;
                case 'c': virtualKeyCode = VirtualKeyCode.KeyC; break;
                case 'd': virtualKeyCode = VirtualKeyCode.KeyD; break;
                case 'e': virtualKeyCode = VirtualKeyCode.KeyE; break;
                case 'f': virtualKeyCode = VirtualKeyCode.KeyF; break;
                case 'g': virtualKeyCode = VirtualKeyCode.KeyG; break;
                case 'h': virtualKeyCode = VirtualKeyCode.KeyH; break;
                case 'i': virtualKeyCode = VirtualKeyCode.KeyI; break;
                case 'j': virtualKeyCode = VirtualKeyCode.KeyJ; break;
                case 'k': virtualKeyCode = VirtualKeyCode.KeyK; break;
                case 'l': virtualKeyCode = VirtualKeyCode.KeyL; break;
                case 'm': virtualKeyCode = VirtualKeyCode.KeyM; break;
                case 'n': virtualKeyCode = VirtualKeyCode.KeyN; break;
                case 'o': virtualKeyCode = VirtualKeyCode.KeyO; break;
                case 'p': virtualKeyCode = VirtualKeyCode.KeyP; break;
                case 'q': virtualKeyCode = VirtualKeyCode.KeyQ; break;
                case 'r': virtualKeyCode = VirtualKeyCode.KeyR; break;
                case 's': virtualKeyCode = VirtualKeyCode.KeyS; break;
                case 't': virtualKeyCode = VirtualKeyCode.KeyT; break;
                case 'u': virtualKeyCode = VirtualKeyCode.KeyU; break;
                case 'v': virtualKeyCode = VirtualKeyCode.KeyV; break;
                case 'w': virtualKeyCode = VirtualKeyCode.KeyW; break;
                case 'x': virtualKeyCode = VirtualKeyCode.KeyX; break;
                case 'y': virtualKeyCode = VirtualKeyCode.KeyY; break;
                case 'z': virtualKeyCode = VirtualKeyCode.KeyZ; break;

                case ';': virtualKeyCode = VirtualKeyCode.Oem1; break;
                case '=': virtualKeyCode = VirtualKeyCode.Equals; break;
                case ',': virtualKeyCode = VirtualKeyCode.Comma; break;
                case '-': virtualKeyCode = VirtualKeyCode.Minus; break;
                case '.': virtualKeyCode = VirtualKeyCode.Period; break;
                case '/': virtualKeyCode = VirtualKeyCode.Oem2; break;
                case '`': virtualKeyCode = VirtualKeyCode.Oem3; break;
                case '[': virtualKeyCode = VirtualKeyCode.Oem4; break;
                case '\\': virtualKeyCode = VirtualKeyCode.Oem5; break;
                case ']': virtualKeyCode = VirtualKeyCode.Oem6; break;
                case '\'': virtualKeyCode = VirtualKeyCode.Oem7; break;

                // These are the Shift forms of the punctuation keys above; ':' gives Oem1 with
                // Shift, the same key as ';'.
                case ':': modifierKey = ModifierKey.Shift; virtualKeyCode = VirtualKeyCode.Oem1; break;
                case '+': modifierKey = ModifierKey.Shift; virtualKeyCode = VirtualKeyCode.Equals; break;
                case '<': modifierKey = ModifierKey.Shift; virtualKeyCode = VirtualKeyCode.Comma; break;
                case '_': modifierKey = ModifierKey.Shift; virtualKeyCode = VirtualKeyCode.Minus; break;
                case '>': modifierKey = ModifierKey.Shift; virtualKeyCode = VirtualKeyCode.Period; break;
                case '?': modifierKey = ModifierKey.Shift; virtualKeyCode = VirtualKeyCode.Oem2; break;
                case '~': modifierKey = ModifierKey.Shift; virtualKeyCode = VirtualKeyCode.Oem3; break;
                case '{': modifierKey = ModifierKey.Shift; virtualKeyCode = VirtualKeyCode.Oem4; break;
                case '|': modifierKey = ModifierKey.Shift; virtualKeyCode = VirtualKeyCode.Oem5; break;
                case '}': modifierKey = ModifierKey.Shift; virtualKeyCode = VirtualKeyCode.Oem6; break;
                case '"': modifierKey = ModifierKey.Shift; virtualKeyCode = VirtualKeyCode.Oem7; break;

                // Control characters map to their keys; '\n' gives Return, while '\r' is not
                // listed and falls to the default.
                case '\b': virtualKeyCode = VirtualKeyCode.Back; break;
                case '\t': virtualKeyCode = VirtualKeyCode.Tab; break;
                case '\n': virtualKeyCode = VirtualKeyCode.Return; break;
                case ' ': virtualKeyCode = VirtualKeyCode.Space; break;

                default:
                    Tracer.Error($"'{c}' key binding not supported");
                    break;
            }
            // The caller's modifiers are merged with any Shift chosen above, so '?' with
            // ControlOrCommand gives Oem2 with ControlOrCommand|Shift.
            modifierKey |= modifier;
            var keyboardKey = new KeyboardKey(virtualKeyCode, modifierKey);
            return keyboardKey;
        }

        public static Boolean IsNone(this VirtualKeyCode virtualKeyCode)
        {
            return virtualKeyCode == VirtualKeyCode.None;
        }

        public static Boolean IsModifierKey(this VirtualKeyCode virtualKeyCode)
        {
            // True for the generic, left and right Control, Alt and Shift codes and both Windows
            // keys, but not Caps; this is the same set TryConvertVirtualKeyCodeToModifierKey
            // accepts when includeCapsLock is false.
            return virtualKeyCode == VirtualKeyCode.Control ||
                    virtualKeyCode == VirtualKeyCode.ControlLeft ||
                    virtualKeyCode == VirtualKeyCode.ControlRight ||
                    virtualKeyCode == VirtualKeyCode.Alt ||
                    virtualKeyCode == VirtualKeyCode.AltLeft ||
                    virtualKeyCode == VirtualKeyCode.AltRight ||
                    virtualKeyCode == VirtualKeyCode.Shift ||
                    virtualKeyCode == VirtualKeyCode.ShiftLeft ||
                    virtualKeyCode == VirtualKeyCode.ShiftRight ||
                    virtualKeyCode == VirtualKeyCode.WindowsLeft ||
                    virtualKeyCode == VirtualKeyCode.WindowsRight ? true : false;
        }

        public static Boolean TryConvertVirtualKeyCodeToModifierKey(this VirtualKeyCode virtualKeyCode, out ModifierKey modifierKey)
        {
            // This overload never treats Caps as a modifier.
            return virtualKeyCode.TryConvertVirtualKeyCodeToModifierKey(false, out modifierKey);
        }

        public static Boolean TryConvertVirtualKeyCodeToModifierKey(this VirtualKeyCode virtualKeyCode, Boolean includeCapsLock, out ModifierKey modifierKey)
        {
            switch (virtualKeyCode)
            {
                case VirtualKeyCode.Control:
                case VirtualKeyCode.ControlLeft:
                case VirtualKeyCode.ControlRight:
                    // All three Control codes map to ControlOrCommand rather than Control, so a
                    // converted key prints as "ControlOrCommand" through GetString.
                    modifierKey = ModifierKey.ControlOrCommand;
                    return true;
                case VirtualKeyCode.Alt:
                case VirtualKeyCode.AltLeft:
                case VirtualKeyCode.AltRight:
                    modifierKey = ModifierKey.Alt;
                    return true;
                case VirtualKeyCode.Shift:
                case VirtualKeyCode.ShiftLeft:
                case VirtualKeyCode.ShiftRight:
                    modifierKey = ModifierKey.Shift;
                    return true;
                case VirtualKeyCode.WindowsLeft:
                case VirtualKeyCode.WindowsRight:
                    modifierKey = ModifierKey.Windows;
                    return true;
                case VirtualKeyCode.Caps:
                    // Caps counts only on request; otherwise it fails like any non-modifier key,
                    // with None in the out value.
                    if (includeCapsLock)
                    {
                        modifierKey = ModifierKey.CapsLock;
                        return true;
                    }
                    modifierKey = ModifierKey.None;
                    return false;
                default:
                    modifierKey = ModifierKey.None;
                    return false;
            }
        }

        public static Boolean IsExtendedKey(this VirtualKeyCode virtualKeyCode)
        {
            // True for exactly the 17 codes listed, which include the right Control and Alt keys
            // but not the left ones or the generic Control and Alt codes.
            switch (virtualKeyCode)
            {
                case VirtualKeyCode.Break:
                case VirtualKeyCode.PageUp:
                case VirtualKeyCode.PageDown:
                case VirtualKeyCode.End:
                case VirtualKeyCode.Home:
                case VirtualKeyCode.ArrowLeft:
                case VirtualKeyCode.ArrowUp:
                case VirtualKeyCode.ArrowRight:
                case VirtualKeyCode.ArrowDown:
                case VirtualKeyCode.Insert:
                case VirtualKeyCode.Delete:
                case VirtualKeyCode.WindowsLeft:
                case VirtualKeyCode.WindowsRight:
                case VirtualKeyCode.Apps:
                case VirtualKeyCode.Divide:
                case VirtualKeyCode.ControlRight:
                case VirtualKeyCode.AltRight:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Holds one of three shapes: one or two KeyboardKeys, a character with modifiers, or a virtual
    /// key code with modifiers. Properties a constructor does not set keep null, None or '\0'. The
    /// debugger text uses null-conditional access, so a missing KeyboardKey2 shows as empty.
    /// </summary>
    [DebuggerDisplay("KeyboardKey1 '{KeyboardKey1?.VirtualKeyCode}+{KeyboardKey1?.ModifierKey}' KeyboardKey2 '{KeyboardKey2?.VirtualKeyCode}+{KeyboardKey2?.ModifierKey}'")]
    public class KeyboardShortcut
    {
        public KeyboardKey KeyboardKey1 { get; }
        public KeyboardKey KeyboardKey2 { get; }
        public ModifierKey ModifierKey { get; } = ModifierKey.None;
        public Char Character { get; } = '\0';
        public VirtualKeyCode VirtualKeyCode { get; } = VirtualKeyCode.None;

        public KeyboardShortcut(KeyboardKey keyboardKey)
        {
            this.KeyboardKey1 = keyboardKey;
        }

        public KeyboardShortcut(KeyboardKey keyboardKeyPlus, KeyboardKey keyboardKeyMinus)
        {
            this.KeyboardKey1 = keyboardKeyPlus;
            this.KeyboardKey2 = keyboardKeyMinus;
        }

        public KeyboardShortcut(Char character, ModifierKey modifierKey)
        {
            this.Character = character;
            this.ModifierKey = modifierKey;
        }

        public KeyboardShortcut(VirtualKeyCode virtualKeyCode, ModifierKey modifierKey)
        {
            this.VirtualKeyCode = virtualKeyCode;
            this.ModifierKey = modifierKey;
        }

        public Boolean IsValid()
        {
            // The != tests bind tighter than ^, so this is true when exactly one of Character and
            // VirtualKeyCode is set. A character shortcut such as 'a' passes, and the two
            // KeyboardKey constructors set neither, so those shortcuts report false.
            return this.Character != '\0' ^ this.VirtualKeyCode != VirtualKeyCode.None;
        }
    }
}
