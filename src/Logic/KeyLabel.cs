using System;
using System.Collections.Generic;
using System.Text;

namespace DemigodPanel.Logic
{
    // A key name as shown to the player. Translate, when set, is asked first; otherwise a short
    // name from the table, the digit of an AlphaN key, or NumN for a keypad key.
    /// <summary>
    /// Pure, so both sides spell a chord alike.
    /// </summary>
    public static class KeyLabel
    {
        /// <summary>
        /// An optional override asked first for a key's label. Where it is null or answers with an
        /// empty label, the built-in spelling is used.
        /// </summary>
        public static Func<string, string> Translate;

        public static string Of(string key)
        {
            // Null, empty and "None" give an empty label, which the two-key overload reads as no
            // binding.
            if (string.IsNullOrEmpty(key) || key == "None") return string.Empty;
            string label = Translate?.Invoke(key);
            // An empty translation falls through to the built-in names. The override is asked
            // before the built-in forms, so it can replace even a mouse label.
            if (!string.IsNullOrEmpty(label)) return label;
            if (Short.TryGetValue(key, out var s)) return s;
            // Only AlphaN with one character after Alpha: "Alpha7" gives "7". A longer name that
            // happens to start with Alpha keeps its full text.
            if (key.Length == 6 && key.StartsWith("Alpha"))
                return key.Substring(5);
            // Any Keypad key: "Keypad5" gives "Num5", "KeypadEnter" gives "NumEnter".
            if (key.StartsWith("Keypad")) return "Num" + key.Substring(6);
            return key;
        }

        // Modifiers first, each followed by '+', then the main key.
        public static string Of(string mainKey, IEnumerable<string> modifiers)
        {
            // With no main key the modifiers are dropped too. Example: LeftControl and LeftShift
            // with Alpha1 give "LCtrl+LShift+1" when Translate returns nothing. So a chord is never
            // shown as a trailing "LShift+".
            string main = Of(mainKey);
            if (main.Length == 0) return main;
            var sb = new StringBuilder();
            if (modifiers != null)
                foreach (var m in modifiers)
                {
                    // Modifiers that spell as empty, such as None, are skipped so no doubled plus
                    // sign appears.
                    string label = Of(m);
                    if (label.Length > 0) sb.Append(label).Append('+');
                }
            return sb.Append(main).ToString();
        }

        // Short forms for mouse buttons, so a binding row reads as it will be read on a mouse, and
        // the long modifier and punctuation names a binding row reads better without.
        static readonly Dictionary<string, string> Short = new Dictionary<string, string>
        {
            { "Mouse0", "LMB" }, { "Mouse1", "RMB" }, { "Mouse2", "MMB" },
            { "Mouse3", "M3" },  { "Mouse4", "M4" },  { "Mouse5", "M5" },  { "Mouse6", "M6" },
            { "LeftShift", "LShift" },    { "RightShift", "RShift" },
            { "LeftControl", "LCtrl" },   { "RightControl", "RCtrl" },
            { "LeftAlt", "LAlt" },        { "RightAlt", "RAlt" },
            { "BackQuote", "`" },   { "Minus", "-" },    { "Equals", "=" },
            { "Comma", "," },       { "Period", "." },   { "Slash", "/" },
            { "Backslash", "\\" },  { "Semicolon", ";" }, { "Quote", "'" },
            { "LeftBracket", "[" }, { "RightBracket", "]" },
            { "Return", "Enter" },  { "Escape", "Esc" },  { "CapsLock", "Caps" },
            { "PageUp", "PgUp" },   { "PageDown", "PgDn" },
            { "Delete", "Del" },    { "Insert", "Ins" },  { "Backspace", "Bksp" },
        };
    }
}
