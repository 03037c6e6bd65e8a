using System.Collections.Generic;

namespace DemigodPanel.Logic;

// One colour per damage type, and the one place either text surface asks which the
// element's is, so the two cannot disagree.
public static class ElementColours
{
    // blunt, slash and pierce are one element to the game, so they share its colour.
    private static readonly Dictionary<string, string> Hex = new Dictionary<string, string>
    {
        { "spirit", "CCA6FF" }, { "poison", "9ED94D" }, { "fire", "FF6B3D" },
        { "frost", "9EE0FF" }, { "lightning", "5C9AFF" }, { "physical", "FF4D6D" },
        { "true", "FFFFFF" },
    };

    /// <summary>
    /// The keys are canonical names only; the physical aliases are not included.
    /// </summary>
    public static IEnumerable<string> Ids => Hex.Keys;

    // Folds the physical aliases into physical and returns null for anything unknown.
    public static string Canonical(string id)
    {
        if (id == null) return null;
        if (id == "blunt" || id == "slash" || id == "pierce") return "physical";
        return Hex.ContainsKey(id) ? id : null;
    }

    public static string HexOf(string id)
    {
        var name = Canonical(id);
        // Unknown ids fall back to white, the same colour as true damage.
        return name != null ? Hex[name] : "FFFFFF";
    }
}
