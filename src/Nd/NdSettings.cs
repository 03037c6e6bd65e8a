using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using DemigodPanel.Logic;

namespace DemigodPanel.Nd;

/// <summary>
/// Resolves ids of the form "Type.field" to a static ConfigEntry field in Norse Demigods and reads
/// it as a number.
/// </summary>
internal sealed class NdSettings : ISettingSource
{
    public static readonly NdSettings Instance = new NdSettings();

    // Fully-qualified because several Norse Demigods namespaces also carry a
    // class with the same name, so a bare type name can resolve to the wrong one.
    private static readonly string[] Namespaces =
    {
        "NorseDemigods.",
        "NorseDemigods.Abilities.",
        "NorseDemigods.Attributes.",
        "NorseDemigods.Demigods.",
        "NorseDemigods.StatusEffects."
    };

    /// <summary>
    /// Caches misses as null too, so an id that fails to resolve is looked up by reflection only
    /// once.
    /// </summary>
    private readonly Dictionary<string, FieldInfo> _fields = new Dictionary<string, FieldInfo>();
    private Assembly _nd;

    public bool TryGet(string id, out double value)
    {
        value = 0;
        // The first use of an id does the reflection; later calls only read the cached field.
        if (!_fields.TryGetValue(id, out var field))
        {
            field = Find(id);
            _fields[id] = field;
        }

        // A field that is missing, null or not a ConfigEntry reads as unresolved and the caller
        // drops the line.
        if (!(field?.GetValue(null) is ConfigEntryBase c)) return false;
        if (SettingValue.TryToDouble(c.BoxedValue, out value)) return true;

        // ND declares every enum as strings with an acceptable list, so the underlying
        // type is lost the moment the config binds. Recover the ordinal from the
        // position in the list so the value still reads as a number.
        return c.Description?.AcceptableValues is AcceptableValueList<string> list
               && SettingValue.TryChoiceIndex(c.BoxedValue, list.AcceptableValues, out value);
    }

    private FieldInfo Find(string id)
    {
        var dot = id.IndexOf('.');
        // Needs a dot with text on both sides: "Abilities" or "Foo." returns null, while "A.b"
        // splits into type "A" and field "b".
        if (dot <= 0 || dot == id.Length - 1) return null;

        try
        {
            // Reflects on whatever Norse Demigods is actually loaded. If a field has
            // moved the placeholder goes blank rather than throwing.
            _nd ??= typeof(NorseDemigods.Configs).Assembly;
            var type = id.Substring(0, dot);
            var field = id.Substring(dot + 1);

            // The first namespace that declares the type with a matching config field wins, so the
            // order of the list settles ties.
            foreach (var ns in Namespaces)
            {
                var t = _nd.GetType(ns + type, false);
                // Static fields only, public or not, because the settings live as static config
                // entries.
                var f = t?.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                if (f != null && typeof(ConfigEntryBase).IsAssignableFrom(f.FieldType)) return f;
            }
        }
        catch (Exception e)
        {
            // Debug, not Warning: this runs on the render path, once per id.
            Plugin.Log.LogDebug("Norse Demigods setting " + id + " not found: " + e.Message);
        }
        return null;
    }
}
