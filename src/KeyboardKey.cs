namespace Zalbevan {
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Immutable key combination of a virtual key code and modifier flags, compared by value;
    /// equality, operators and hashing all route through the static Equals.
    /// </summary>
    [DebuggerDisplay("VirtualKeyCode '{VirtualKeyCode}' ModifierKey '{ModifierKey}'")]
    public class KeyboardKey : IEquatable<KeyboardKey> {
        public VirtualKeyCode VirtualKeyCode { get; }

        public ModifierKey ModifierKey { get; }

        public KeyboardKey(VirtualKeyCode virtualKeyCode, ModifierKey modifierKey) {
            this.VirtualKeyCode = virtualKeyCode;
            this.ModifierKey = modifierKey;
        }

        /// <summary>
        /// Builds a readable name from the modifier display name, a plus sign and the key name with
        /// a leading "Key" removed. When the key code is None, only the modifier part is returned,
        /// with no trailing plus.
        /// </summary>
        public String GetDisplayName() {
            var prefix = this.ModifierKey.GetDisplayName();

            if (this.VirtualKeyCode == VirtualKeyCode.None) {
                return prefix;
            }

            if (prefix.Length > 0) {
                prefix += "+";
            }

            var keyName = this.VirtualKeyCode.ToString();

            if (keyName.StartsWithNoCase("Key")) {
                keyName = keyName.Substring(3);
            }

            return prefix + keyName;
        }

        /// <summary>
        /// Unlike GetDisplayName, this keeps the raw enum names and still appends the key when it
        /// is None.
        /// </summary>
        public override String ToString() {
            var prefix = this.ModifierKey.GetString();

            if (prefix.Length > 0) {
                prefix += "+";
            }

            return prefix + this.VirtualKeyCode.ToString();
        }

        public static KeyboardKey ChangeModifierKey(KeyboardKey keyCode, ModifierKey modifierKey) {
            return null == keyCode ? null : new KeyboardKey(keyCode.VirtualKeyCode, modifierKey);
        }

        public static Boolean Equals(KeyboardKey a, KeyboardKey b) {
            // Casting to Object forces a reference comparison; the overloaded == would call back
            // into Equals and recurse. Two nulls return true here.
            if ((Object)a == (Object)b) {
                return true;
            }

            if (null == a || null == b) {
                return false;
            }

            return a.VirtualKeyCode == b.VirtualKeyCode && a.ModifierKey == b.ModifierKey;
        }

        public static Boolean operator ==(KeyboardKey a, KeyboardKey b) {
            return Equals(a, b);
        }

        public static Boolean operator !=(KeyboardKey a, KeyboardKey b) {
            return !Equals(a, b);
        }

        Boolean IEquatable<KeyboardKey>.Equals(KeyboardKey that) {
            return Equals(this, that);
        }

        public override Boolean Equals(Object that) {
            // A non-KeyboardKey argument becomes null and so compares unequal.
            return Equals(this, that as KeyboardKey);
        }

        /// <summary>
        /// Key code takes the low 16 bits and the modifier the high bits, e.g. key 0x41 with
        /// modifier 2 gives 0x20041.
        /// </summary>
        public override Int32 GetHashCode() {
            return (UInt16)this.VirtualKeyCode | (Int32)this.ModifierKey << 16;
        }
    }
}
