// Stand-in for Valheim's global Utils.FindChild and its string extensions (GetStableHashCode,
// RemoveRichTextTags), written from DemigodPanel's callers.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public static class Utils
{
    public enum IterativeSearchType { DepthFirst }

    /// <summary>The first transform below the parent (not the parent itself) with that name, depth first.</summary>
    public static Transform FindChild(Transform aParent, string aName, IterativeSearchType searchType = IterativeSearchType.DepthFirst)
    {
        if (aParent == null) return null;
        for (int i = 0; i < aParent.childCount; i++)
        {
            Transform child = aParent.GetChild(i);
            if (child.name == aName) return child;
            Transform below = FindChild(child, aName, searchType);
            if (below != null) return below;
        }
        return null;
    }
}

public static class StringExtensionMethods
{
    /// <summary>
    /// A hash that is the same on every run and machine: two djb2 hashes over the even and the odd
    /// characters, combined.
    /// </summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int even = 5381, odd = 5381;
            for (int i = 0; i < str.Length; i += 2)
            {
                even = ((even << 5) + even) ^ str[i];
                if (i + 1 < str.Length) odd = ((odd << 5) + odd) ^ str[i + 1];
            }
            return even + odd * 1566083941;
        }
    }

    /// <summary>The text without its &lt;tags&gt;.</summary>
    public static string RemoveRichTextTags(this string input) => Regex.Replace(input, "<[^>]*>", string.Empty);
}
