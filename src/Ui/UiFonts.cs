using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace DemigodPanel.Ui;

/// Resolves the body font and renders glyphs it lacks through a symbol font generated at runtime
/// and registered by name; a glyph neither face knows falls back to plain text.
internal static class UiFonts
{
    private const string SymbolFontName = "DemigodPanelSymbols";
    private static readonly Dictionary<char, string> Glyphs = new Dictionary<char, string>();
    private static TMP_FontAsset _body;
    private static TMP_FontAsset _symbols;
    private static bool _resolved;
    private static bool _symbolsTried;

    /// The regular AveriaSerif face, or Jotunn's AveriaSansLibre when none is loaded.
    public static TMP_FontAsset Body
    {
        get { Resolve(); return _body; }
    }

    /// Resolves every glyph the UI markup uses up front, so the first hover doesn't pay for it.
    public static void Warm() { Resolve(); Glyph('▲', "+"); Glyph('•', "-"); Glyph('–', "-"); Glyph('◆', "*"); Glyph('✔', "+"); Glyph('✖', "x"); Glyph('→', ">"); }

    public static string Up => Glyph('▲', "+");

    public static string Glyph(char c, string fallback)
    {
        // Each result is cached per character, including the fallback, so a later font change does
        // not re-run the lookup.
        if (Glyphs.TryGetValue(c, out string cached)) return cached;
        Resolve();
        string text = fallback;
        // The body face is checked first, with fallback search and the symbol face only tried when
        // it lacks the glyph; the symbol tag is emitted only when that face actually has the
        // character.
        if (_body != null && _body.HasCharacter(c, true, true))
            text = c.ToString();
        else if (Symbols() != null && _symbols.HasCharacter(c, false, true))
            text = "<font=\"" + SymbolFontName + "\">" + c + "</font>";
        Glyphs[c] = text;
        return text;
    }

    private static void Resolve()
    {
        if (_resolved) return;
        // Set before the search, so a pass that finds nothing is not repeated; Body stays null if
        // no AveriaSerif and no Jotunn font exist.
        _resolved = true;

        // Variant choice would otherwise follow the asset search order; the regular weight has to
        // mean regular weight.
        TMP_FontAsset fallback = null;
        foreach (TMP_FontAsset asset in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
        {
            string name = asset != null ? asset.name : null;
            if (name == null || name.IndexOf("AveriaSerif", System.StringComparison.OrdinalIgnoreCase) < 0
                || name.IndexOf("Bold", System.StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("Italic", System.StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("Light", System.StringComparison.OrdinalIgnoreCase) >= 0)
                continue;
            if (name.IndexOf("Regular", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                _body = asset;
                break;
            }
            // With no "Regular" name, the shortest remaining AveriaSerif name wins, which is taken
            // as the least decorated variant.
            if (fallback == null || name.Length < fallback.name.Length) fallback = asset;
        }
        // `is null` tests the C# reference only, so the Unity `==` below is what catches a
        // destroyed asset.
        if (_body is null) _body = fallback;
        if (_body == null && Jotunn.Managers.GUIManager.Instance != null)
            _body = Jotunn.Managers.GUIManager.Instance.TMP_AveriaSansLibre;
    }

    private static TMP_FontAsset Symbols()
    {
        if (_symbolsTried) return _symbols;
        // Only one attempt is made; if every OS font fails, glyphs keep their plain-text fallback
        // for the rest of the session.
        _symbolsTried = true;
        foreach (string source in new[] { "Segoe UI Symbol", "Arial Unicode MS", "Arial", "DejaVu Sans" })
        {
            try { _symbols = TMP_FontAsset.CreateFontAsset(source, "Regular", 90); }
            catch (System.Exception e) { Plugin.Log.LogDebug("No symbol font " + source + ": " + e.Message); _symbols = null; }
            if (_symbols == null) continue;
            _symbols.name = SymbolFontName;
            // The hash must match the name so that the `<font="...">` markup in Glyph resolves to
            // this asset through MaterialReferenceManager.
            _symbols.hashCode = TMP_TextUtilities.GetHashCode(SymbolFontName);
            MaterialReferenceManager.AddFontAsset(_symbols);
            break;
        }
        return _symbols;
    }
}
