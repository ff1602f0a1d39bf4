/*
 * Holds one keyboard parameter for the action editor, which is either a single Unicode character
 * or a key with modifiers, a keyboard layout id, an optional display name and optional native
 * data. The kind is fixed in the constructor, and the setters for the other kind throw. ToString
 * and TryParse form a text round trip: a character becomes one hex part, and a key becomes four
 * combined parts. Equality and hashing compare the kind, character, key and layout id only.
 */
namespace Zalbevan
{
    using System;
    using System.Globalization;

    public class ActionEditorKeyboardKeyParameter : IEquatable<ActionEditorKeyboardKeyParameter>
    {
        /// <summary>
        /// Set once by the constructor; IsKeyboardChar, IsKeyboardKey and the Ensure guards all
        /// read it to decide which setters are allowed.
        /// </summary>
        private readonly ActionEditorKeyboardKeyBehavior _controlBehavior;

        public string DisplayName { get; private set; }
        public char KeyboardChar { get; private set; } = '\0';
        public KeyboardKey KeyboardKey { get; private set; }
        public uint KeyboardLayoutId { get; private set; }
        public string NativeData { get; private set; }

        public ActionEditorKeyboardKeyParameter(char keyboardChar)
        {
            this._controlBehavior = ActionEditorKeyboardKeyBehavior.KeyboardChar;
            this.SetKeyboardChar(keyboardChar);
        }

        public ActionEditorKeyboardKeyParameter(KeyboardKey keyboardKey, uint keyboardLayoutId, String displayName, String nativeData)
        {
            this._controlBehavior = ActionEditorKeyboardKeyBehavior.KeyboardKey;
            this.SetKeyboardKey(keyboardKey, keyboardLayoutId, displayName, nativeData);
        }

        public Boolean IsKeyboardChar() => ActionEditorKeyboardKeyBehavior.KeyboardChar == this._controlBehavior;

        public Boolean IsKeyboardKey() => ActionEditorKeyboardKeyBehavior.KeyboardKey == this._controlBehavior;

        /// <summary>
        /// Throws InvalidOperationException on a key-kind instance. '\0' gives an empty display
        /// name. Control, format, private-use and unassigned characters show as a box, since they
        /// have no visible glyph. Any other character shows as itself. Always returns true.
        /// </summary>
        public Boolean SetKeyboardChar(char keyboardChar)
        {
            this.EnsureKeyboardChar();

            this.KeyboardChar = keyboardChar;

            if (0 == this.KeyboardChar)
            {
                this.DisplayName = "";
            }
            else
            {
                switch (Char.GetUnicodeCategory(this.KeyboardChar))
                {
                    case UnicodeCategory.Control:
                    case UnicodeCategory.Format:
                    case UnicodeCategory.PrivateUse:
                    case UnicodeCategory.OtherNotAssigned:
                        this.DisplayName = "□";
                        break;

                    default:
                        this.DisplayName = String.Format("{0}", keyboardChar);
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// A null displayName falls back to the key's own display name. Passing null is how the
        /// other setters reset the name after changing the key.
        /// </summary>
        public Boolean SetKeyboardKey(KeyboardKey keyboardKey, uint keyboardLayoutId, String displayName, String nativeData)
        {
            this.EnsureKeyboardKey();

            this.KeyboardKey = keyboardKey;
            this.KeyboardLayoutId = keyboardLayoutId;
            this.DisplayName = displayName ?? this.KeyboardKey?.GetDisplayName();
            this.NativeData = nativeData;
            return true;
        }

        /// <summary>
        /// Keeps the current modifiers and swaps only the virtual key code. Passing null for the
        /// name makes SetKeyboardKey derive it from the new key, and the native data is cleared.
        /// </summary>
        public Boolean SetVirtualKeyCode(VirtualKeyCode virtualKeyCode, uint keyboardLayoutId)
        {
            this.EnsureKeyboardKey();

            KeyboardKey keyboardKey = new KeyboardKey(virtualKeyCode, this.KeyboardKey.ModifierKey);

            this.SetKeyboardKey(keyboardKey, keyboardLayoutId, null, null);
            return true;
        }

        /// <summary>
        /// True only when every flag in modifierKey is set on the current key. It is false when
        /// there is no key.
        /// </summary>
        public Boolean GetModifierKey(ModifierKey modifierKey) => this.KeyboardKey?.ModifierKey.HasFlag(modifierKey) == true;

        /// <summary>
        /// Sets or clears the given modifier flags on top of the current ones, keeping the virtual
        /// key code. As in SetVirtualKeyCode, the display name is re-derived and the native data is
        /// dropped.
        /// </summary>
        public Boolean SetModifierKey(ModifierKey modifierKey, Boolean setModifier, uint keyboardLayoutId)
        {
            ModifierKey modifierKeyState = this.KeyboardKey?.ModifierKey ?? ModifierKey.None;
            ModifierKey newtModifierKeyState = setModifier ? modifierKeyState | modifierKey : modifierKeyState & ~modifierKey;

            KeyboardKey keyboardKey = new KeyboardKey(this.KeyboardKey.VirtualKeyCode, newtModifierKeyState);

            this.SetKeyboardKey(keyboardKey, keyboardLayoutId, null, null);
            return true;
        }

        /// <summary>
        /// Character kind: '\0' gives "", and otherwise the code is written as four hex digits,
        /// e.g. 'A' becomes "0041". Key kind: four combined parts (key, decimal layout id, display
        /// name, native data), with null parts written as "". TryParse reads both forms back.
        /// </summary>
        public override String ToString() => this.IsKeyboardChar()
            ? this.KeyboardChar == 0 ? "" : String.Format("{0:X04}", (int)this.KeyboardChar)
            : CombinedString.Combine(new[] { this.KeyboardKey.ToString(), String.Format("{0}", this.KeyboardLayoutId), this.DisplayName ?? "", this.NativeData ?? "" });

        /// <summary>
        /// Returns null instead of a result flag when the text cannot be parsed.
        /// </summary>
        public static ActionEditorKeyboardKeyParameter Parse(String parameter)
            => ActionEditorKeyboardKeyParameter.TryParse(parameter, out ActionEditorKeyboardKeyParameter keyboardKeyParameter) ? keyboardKeyParameter : null;

        /// <summary>
        /// Unlike the two-argument overload, empty or null text is not an error here. It yields a
        /// blank parameter of the requested kind: '\0' for a character, or a key with no code, no
        /// modifiers and layout 0. Non-empty text ignores behavior, so its kind comes from the text
        /// itself.
        /// </summary>
        public static bool TryParse(String parameter, ActionEditorKeyboardKeyBehavior behavior, out ActionEditorKeyboardKeyParameter keyboardKeyParameter)
        {
            if (String.IsNullOrEmpty(parameter))
            {
                if (ActionEditorKeyboardKeyBehavior.KeyboardChar == behavior)
                {
                    keyboardKeyParameter = new ActionEditorKeyboardKeyParameter('\0');
                    return true;
                }
                if (ActionEditorKeyboardKeyBehavior.KeyboardKey == behavior)
                {
                    keyboardKeyParameter = new ActionEditorKeyboardKeyParameter(new KeyboardKey(VirtualKeyCode.None, ModifierKey.None), 0, null, null);
                    return true;
                }
                keyboardKeyParameter = null;
                return false;
            }
            return ActionEditorKeyboardKeyParameter.TryParse(parameter, out keyboardKeyParameter);
        }

        public static Boolean TryParse(String parameter, out ActionEditorKeyboardKeyParameter keyboardKeyParameter)
        {
            keyboardKeyParameter = null;

            if (String.IsNullOrEmpty(parameter))
            {
                Tracer.Error("KeyboardKeyParameter: empty string");
                return false;
            }

            // The part count picks the kind: one part is a hex character code, four parts are a
            // key. Any other count is logged and rejected.
            CombinedString combinedString = new CombinedString(parameter, true);
            if (1 == combinedString.PartsCount)     // Unicode char
            {
                if (!StringExtensions.TryParseHex(combinedString.String1, out UInt32 unicodeChar))
                {
                    Tracer.Error("KeyboardKeyParameter: invalid UnicodeChar '" + combinedString.String1 + "'");
                    return false;
                }

                // The parsed value is a UInt32, and the cast keeps only its low 16 bits as the
                // char.
                keyboardKeyParameter = new ActionEditorKeyboardKeyParameter((char)unicodeChar);
                return true;
            }
            else if (4 == combinedString.PartsCount)
            {
                if (!KeyboardExtensions.TryParseKeyboardKey(combinedString.String1, out KeyboardKey keyboardKey))
                {
                    Tracer.Error("KeyboardKeyParameter: invalid KeyboardKey '" + combinedString.String1 + "'");
                    return false;
                }

                if (!UInt32.TryParse(combinedString.String2, out UInt32 keyboardLayoutId))
                {
                    Tracer.Error("KeyboardKeyParameter: invalid keyboard layout '" + combinedString.String2 + "'");
                    return false;
                }

                // DisplayName
                String displayName = String.IsNullOrEmpty(combinedString.String3) ? null : combinedString.String3;

                // NativeData (optional)
                String nativeData = String.IsNullOrEmpty(combinedString.String4) ? null : combinedString.String4;

                keyboardKeyParameter = new ActionEditorKeyboardKeyParameter(keyboardKey, keyboardLayoutId, displayName, nativeData);
                return true;
            }

            Tracer.Error(String.Format("KeyboardKeyParameter: string has {0} parts", combinedString.PartsCount));
            return false;
        }

        /// <summary>
        /// Reads the low 16 bits of the layout id as a language culture id and the high 16 bits as
        /// a region culture id. The result is the language's three-letter ISO name, a dash, and a
        /// region code, all upper-cased. For a region culture name of five characters such as
        /// "xx-YY", the part after the dash is used. Otherwise that culture's two-letter ISO
        /// language name is used. The CultureInfo constructor throws for ids it does not recognize.
        /// </summary>
        public String GetKeyboardLayoutDisplayName()
        {
            UInt32 languageId = this.KeyboardLayoutId & 0xFFFF;
            CultureInfo language = new CultureInfo((Int32)languageId);
            String languageName = language.ThreeLetterISOLanguageName;

            UInt32 regionId = (this.KeyboardLayoutId >> 16) & 0xFFFF;
            CultureInfo region = new CultureInfo((Int32)regionId);
            String regionName = 5 == region.Name.Length ? region.Name.Substring(3) : region.TwoLetterISOLanguageName;

            return (languageName + "-" + regionName).ToUpperInvariant();
        }

        /// <summary>
        /// Guard for the character-only setters. It throws InvalidOperationException when the
        /// instance was built as a key.
        /// </summary>
        private void EnsureKeyboardChar()
        {
            if (!this.IsKeyboardChar())
            {
                throw new InvalidOperationException("KeyboardChar expected");
            }
        }

        /// <summary>
        /// Guard for the key-only setters. It throws InvalidOperationException when the instance
        /// was built as a character.
        /// </summary>
        private void EnsureKeyboardKey()
        {
            if (!this.IsKeyboardKey())
            {
                throw new InvalidOperationException("KeyboardKey expected");
            }
        }

        #region IEquatable<ActionEditorKeyboardKeyParameter>

        /// <summary>
        /// The casts to Object make these comparisons reference checks, so they do not call back
        /// into the overloaded == operator. Two nulls are equal, and one null is unequal.
        /// DisplayName and NativeData are not compared, so two keys that differ only in label are
        /// equal.
        /// </summary>
        public static Boolean Equals(ActionEditorKeyboardKeyParameter a, ActionEditorKeyboardKeyParameter b)
        {
            if ((Object)a == (Object)b)
            {
                return true;
            }
            if ((null == (Object)a) || (null == (Object)b))
            {
                return false;
            }
            return (a._controlBehavior == b._controlBehavior)
                && (a.KeyboardChar == b.KeyboardChar)
                && (a.KeyboardKey == b.KeyboardKey)
                && (a.KeyboardLayoutId == b.KeyboardLayoutId);
        }

        public static Boolean operator ==(ActionEditorKeyboardKeyParameter a, ActionEditorKeyboardKeyParameter b)
            => ActionEditorKeyboardKeyParameter.Equals(a, b);

        public static Boolean operator !=(ActionEditorKeyboardKeyParameter a, ActionEditorKeyboardKeyParameter b)
            => !ActionEditorKeyboardKeyParameter.Equals(a, b);

        Boolean IEquatable<ActionEditorKeyboardKeyParameter>.Equals(ActionEditorKeyboardKeyParameter that)
            => ActionEditorKeyboardKeyParameter.Equals(this, that);

        /// <summary>
        /// Any object that is not this type becomes null through the as cast, so comparing with it
        /// is false unless this is null.
        /// </summary>
        public override Boolean Equals(Object that)
            => ActionEditorKeyboardKeyParameter.Equals(this, that as ActionEditorKeyboardKeyParameter);

        /// <summary>
        /// XORs the same four values that Equals compares, so equal instances always produce equal
        /// hashes. A null key contributes 0.
        /// </summary>
        public override Int32 GetHashCode()
            => this._controlBehavior.GetHashCode()
            ^ this.KeyboardChar.GetHashCode()
            ^ (this.KeyboardKey?.GetHashCode() ?? 0)
            ^ this.KeyboardLayoutId.GetHashCode()
            ;

        #endregion
    }
}
