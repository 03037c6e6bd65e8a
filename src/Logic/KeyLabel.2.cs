using System;
using System.Collections.Generic;
using System.Text;

namespace DemigodPanel.Logic
{
    /// <summary>
    /// Spells a key name the way the player reads it: mouse buttons, modifiers and punctuation get
    /// short forms, <c>Alpha</c> keys lose their prefix and a keypad key such as <c>Keypad5</c>
    /// reads as <c>Num5</c>. Pure, so both sides spell a chord alike.
    /// </summary>
    public static class KeyLabel
    {
        // Short forms for mouse buttons, so a binding row reads as it will be read on a mouse.
        private static readonly Dictionary<string, string> Short = new Dictionary<string, string>
        {
            ["Mouse0"] = "LMB",
            ["Mouse1"] = "RMB",
            ["Mouse2"] = "MMB",
            ["Mouse3"] = "M3",
            ["Mouse4"] = "M4",
            ["Mouse5"] = "M5",
            ["Mouse6"] = "M6",
            // The long modifier and punctuation names a binding row reads better without.
            ["LeftShift"] = "LShift",
            ["RightShift"] = "RShift",
            ["LeftControl"] = "LCtrl",
            ["RightControl"] = "RCtrl",
            ["LeftAlt"] = "LAlt",
            ["RightAlt"] = "RAlt",
            ["BackQuote"] = "`",
            ["Minus"] = "-",
            ["Equals"] = "=",
            ["Comma"] = ",",
            ["Period"] = ".",
            ["Slash"] = "/",
            ["Backslash"] = "\\",
            ["Semicolon"] = ";",
            ["Quote"] = "'",
            ["LeftBracket"] = "[",
            ["RightBracket"] = "]",
            ["Return"] = "Enter",
            ["Escape"] = "Esc",
            ["CapsLock"] = "Caps",
            ["PageUp"] = "PgUp",
            ["PageDown"] = "PgDn",
            ["Delete"] = "Del",
            ["Insert"] = "Ins",
            ["Backspace"] = "Bksp",
        };

        /// <summary>
        /// An optional override asked first for a key's label. Where it is null or answers with an
        /// empty label, the built-in spelling is used.
        /// </summary>
        public static Func<string, string> Translate;

        public static string Of(string key)
        {
            // A null key, an empty one or the literal None all spell as empty, and the chord
            // builder reads empty as no binding.
            if (string.IsNullOrEmpty(key) || key == "None")
                return string.Empty;

            // The override is asked before the built-in forms, so it can replace even a mouse
            // label.
            string named = Translate?.Invoke(key);
            if (!string.IsNullOrEmpty(named))
                return named;

            if (Short.TryGetValue(key, out string shorter))
                return shorter;
            // The length check keeps this to single-digit names like Alpha7, so a longer name that
            // happens to start with Alpha keeps its full text.
            if (key.Length == 6 && key.StartsWith("Alpha"))
                return key.Substring(5);
            // This turns Keypad5 into Num5 and KeypadEnter into NumEnter.
            if (key.StartsWith("Keypad"))
                return "Num" + key.Substring(6);
            return key;
        }

        /// <summary>
        /// A chord's label, each key spelled as <see cref="Of(string)"/> spells it: the modifiers
        /// first, then the main key — <c>LShift+F</c>. A main key of None reads as an empty chord.
        /// </summary>
        public static string Of(string mainKey, IEnumerable<string> modifiers)
        {
            string main = Of(mainKey);
            // An unbound main key drops the modifiers too, so a chord is never shown as a trailing
            // "LShift+".
            if (main.Length == 0)
                return main;

            StringBuilder chord = new StringBuilder();
            if (modifiers != null)
            {
                foreach (string modifier in modifiers)
                {
                    // Modifiers that spell as empty, such as None, are skipped so no doubled plus
                    // sign appears.
                    string spelled = Of(modifier);
                    if (spelled.Length > 0)
                        chord.Append(spelled).Append('+');
                }
            }

            return chord.Append(main).ToString();
        }
    }
}
