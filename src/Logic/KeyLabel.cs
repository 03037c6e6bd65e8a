using System;
using System.Collections.Generic;
using System.Text;

namespace DemigodPanel.Logic
{
    // A key name as shown to the player. Translate, when set, is asked first; otherwise a short
    // name from the table, the digit of an AlphaN key, or NumN for a keypad key.
    public static class KeyLabel
    {
        public static Func<string, string> Translate;

        public static string Of(string key)
        {
            // Null, empty and "None" give an empty label, which the two-key overload reads as no
            // binding.
            if (string.IsNullOrEmpty(key) || key == "None") return string.Empty;
            string label = Translate?.Invoke(key);
            // An empty translation falls through to the built-in names.
            if (!string.IsNullOrEmpty(label)) return label;
            if (Short.TryGetValue(key, out var s)) return s;
            // Only AlphaN with one character after Alpha: "Alpha7" gives "7".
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
            // with Alpha1 give "LCtrl+LShift+1" when Translate returns nothing.
            string main = Of(mainKey);
            if (main.Length == 0) return main;
            var sb = new StringBuilder();
            if (modifiers != null)
                foreach (var m in modifiers)
                {
                    string label = Of(m);
                    if (label.Length > 0) sb.Append(label).Append('+');
                }
            return sb.Append(main).ToString();
        }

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
