// Stand-in for BepInEx 5's TomlTypeConverter, written from the setting types DemigodPanel and Norse Demigods bind
// (bool, int, float, string, enums, Vector2, KeyboardShortcut): how each value is written to and read from a .cfg.
using System;
using System.Globalization;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace BepInEx.Configuration
{
    public static class TomlTypeConverter
    {
        /// <summary>
        /// The set of types is fixed in this stub, while BepInEx looks the type up among its
        /// registered converters, a list that callers can extend with
        /// TomlTypeConverter.AddConverter.
        /// </summary>
        public static bool CanConvert(Type type) =>
            type == typeof(string) || type == typeof(bool) || type.IsEnum || type.IsPrimitive || type == typeof(decimal)
            || type == typeof(Vector2) || type == typeof(KeyboardShortcut);

        public static string ConvertToString(object value, Type valueType)
        {
            if (valueType == typeof(string)) return Escape((string)value);
            if (valueType == typeof(bool)) return (bool)value ? "true" : "false";
            if (valueType == typeof(Vector2))
            {
                var v = (Vector2)value;
                return "{\"x\":" + Number(v.x) + ",\"y\":" + Number(v.y) + "}";
            }
            if (valueType == typeof(KeyboardShortcut)) return ((KeyboardShortcut)value).Serialize();
            if (valueType.IsEnum) return value.ToString();
            if (CanConvert(valueType)) return Convert.ToString(value, NumberFormatInfo.InvariantInfo);
            throw new InvalidOperationException("Cannot convert from type " + valueType);
        }

        public static object ConvertToValue(string value, Type valueType)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            if (valueType == typeof(string)) return Unescape(value);
            if (valueType == typeof(bool)) return bool.Parse(value);
            if (valueType == typeof(Vector2))
            {
                JsonElement json = JsonDocument.Parse(value).RootElement;
                return new Vector2(Axis(json, "x"), Axis(json, "y"));
            }
            if (valueType == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(value);
            if (valueType.IsEnum) return Enum.Parse(valueType, value, true);
            if (CanConvert(valueType)) return Convert.ChangeType(value, valueType, NumberFormatInfo.InvariantInfo);
            throw new InvalidOperationException("Cannot convert to type " + valueType);
        }

        // Unity's JsonUtility form: shortest round-trip digits, whole numbers with ".0".
        private static string Number(float f)
        {
            string s = f.ToString("R", NumberFormatInfo.InvariantInfo);
            return float.IsFinite(f) && s.IndexOfAny(new[] { '.', 'E' }) < 0 ? s + ".0" : s;
        }

        // A missing axis reads as 0; a number given as text is read too.
        private static float Axis(JsonElement json, string name)
        {
            if (!json.TryGetProperty(name, out JsonElement axis)) return 0f;
            return axis.ValueKind == JsonValueKind.String
                ? float.Parse(axis.GetString(), NumberStyles.Float, NumberFormatInfo.InvariantInfo)
                : axis.GetSingle();
        }

        // One line per setting: backslashes, line breaks and tabs are written as escapes.
        private static string Escape(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
        }

        private static string Unescape(string text)
        {
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i + 1 == text.Length) { sb.Append(c); continue; }
                char next = text[++i];
                sb.Append(next switch { 'n' => '\n', 'r' => '\r', 't' => '\t', _ => next });
            }
            return sb.ToString();
        }
    }
}
