// Stand-in for BepInEx 5's KeyboardShortcut, written from DemigodPanel's callers: Plugin binds the panel key as
// new KeyboardShortcut(KeyCode.K), Utils.Pressed and AbilityView.Label read MainKey and Modifiers, and the .cfg
// holds it as KeyCode names joined by " + " (main key first).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public struct KeyboardShortcut : IEquatable<KeyboardShortcut>
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut();

        // Main key first, then the modifiers: distinct, without the main key, sorted by value.
        private readonly KeyCode[] _keys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            _keys = mainKey == KeyCode.None
                ? Array.Empty<KeyCode>()
                : new[] { mainKey }.Concat((modifiers ?? Array.Empty<KeyCode>())
                    .Where(k => k != KeyCode.None && k != mainKey).Distinct().OrderBy(k => (int)k)).ToArray();
        }

        public KeyCode MainKey => _keys != null && _keys.Length > 0 ? _keys[0] : KeyCode.None;

        public IEnumerable<KeyCode> Modifiers => (_keys ?? Array.Empty<KeyCode>()).Skip(1);

        public string Serialize() => string.Join(" + ", _keys ?? Array.Empty<KeyCode>());

        /// <summary>Reads "K" or "K + LeftShift"; anything unreadable gives Empty.</summary>
        public static KeyboardShortcut Deserialize(string str)
        {
            try
            {
                KeyCode[] keys = (str ?? string.Empty).Split(new[] { ' ', '+', ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(name => (KeyCode)Enum.Parse(typeof(KeyCode), name)).ToArray();
                return keys.Length == 0 ? Empty : new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
            }
            catch (Exception e) when (e is ArgumentException || e is OverflowException)
            {
                Bootstrap.Chainloader.Log.LogError("Failed to read keybind from settings: " + e.Message);
                return Empty;
            }
        }

        public bool Equals(KeyboardShortcut other) => MainKey == other.MainKey && Modifiers.SequenceEqual(other.Modifiers);
        public override bool Equals(object obj) => obj is KeyboardShortcut other && Equals(other);
        public override int GetHashCode() => (_keys ?? Array.Empty<KeyCode>()).Aggregate(17, (h, k) => h * 31 + (int)k);
    }
}
