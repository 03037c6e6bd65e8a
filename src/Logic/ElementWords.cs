using System;
using System.Text;

namespace DemigodPanel.Logic;

/// <summary>
/// Paints the name of a damage type in its own colour wherever it appears in text.
///
/// Finds whole words only, so "fire" in "fires" stays as it is, and never inside an
/// existing &lt;color&gt; tag.
/// </summary>
public static class ElementWords
{
    // Longest first, so the two-word "true damage" is tried before anything shorter.
    private static readonly string[] Words =
    {
        "true damage", "lightning", "physical", "poison",
        "spirit", "pierce", "frost", "blunt", "slash", "fire",
    };

    // Phrases in which a word stops being an element, whatever their case.
    private static readonly string[] Protected = { "blood slash", "slash healing", "fire giant", "on fire", "fire or shelter", "out fire" };

    /// <summary>
    /// Returns the same instance when nothing matches, and allocates only on the first match.
    /// </summary>
    public static string Tint(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;

        StringBuilder sb = null;
        var copied = 0;
        var coloured = 0;
        var i = 0;
        while (i < text.Length)
        {
            var ch = text[i];
            if (ch == '<')
            {
                var close = text.IndexOf('>', i);
                // An unclosed '<' stops the scan and the rest of the text is copied as it is.
                if (close < 0) break;
                // Counts nested color tags, so words inside any open color span are never tinted;
                // a stray closing tag cannot push the count below zero.
                if (StartsWith(text, i, "<color")) coloured++;
                else if (StartsWith(text, i, "</color") && coloured > 0) coloured--;
                i = close + 1;
                continue;
            }

            // Starts a match only at a word boundary. The matched word and the text after it keep
            // their own case, except the first letter.
            if (coloured == 0 && char.IsLetter(ch) && (i == 0 || !IsWordChar(text[i - 1])))
            {
                var element = Match(text, i, out var length);
                if (element != null)
                {
                    sb ??= new StringBuilder(text.Length + 64);
                    sb.Append(text, copied, i - copied);
                    // The first letter is always written upper case.
                    var word = text.Substring(i, length);
                    sb.Append("<color=#").Append(ElementColours.HexOf(element)).Append('>')
                      .Append(char.ToUpperInvariant(word[0])).Append(word, 1, word.Length - 1)
                      .Append("</color>");
                    i += length;
                    copied = i;
                    continue;
                }
            }
            i++;
        }
        return sb == null ? text : sb.Append(text, copied, text.Length - copied).ToString();
    }

    private static string Match(string text, int at, out int length)
    {
        length = 0;
        foreach (var word in Words)
        {
            // Words is ordered longest first, so the first hit is the longest match at this spot.
            if (at + word.Length > text.Length) continue;
            if (string.Compare(text, at, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0) continue;

            var end = at + word.Length;
            // Whole words only: "fires" or "fire's" fails here and the next word in the list is
            // tried.
            if (end < text.Length && IsWordChar(text[end])) continue;

            // A capitalised word that runs on into a name is part of that name.
            if (char.IsUpper(text[at]) && FollowedByNameWord(text, end)) return null;
            // A protected hit ends the search at this position rather than trying shorter words.
            if (InProtectedPhrase(text, at, end)) return null;

            // Only "true damage" maps to true; the bare "true" is not in Words.
            length = word.Length;
            return word == "true damage" ? "true" : ElementColours.Canonical(word);
        }
        return null;
    }

    // A capitalised word followed by a space and another capital, or by a '(' that
    // opens a parenthesised name, is read as part of a name.
    private static bool FollowedByNameWord(string text, int end)
        => end + 1 < text.Length && text[end] == ' ' && (char.IsUpper(text[end + 1]) || text[end + 1] == '(');

    private static bool InProtectedPhrase(string text, int start, int end)
    {
        foreach (var phrase in Protected)
        {
            // Searches only a window around the match, wide enough to hold any phrase that covers
            // it.
            var from = Math.Max(0, start - phrase.Length);
            var to = Math.Min(text.Length, end + phrase.Length);
            var at = text.IndexOf(phrase, from, to - from, StringComparison.OrdinalIgnoreCase);
            while (at >= 0)
            {
                // The phrase must fully cover the matched word and start at a word boundary; a
                // letter may follow its end.
                if (at <= start && at + phrase.Length >= end)
                    if (at == 0 || !char.IsLetter(text[at - 1])) return true;
                at = at + 1 < to ? text.IndexOf(phrase, at + 1, to - at - 1, StringComparison.OrdinalIgnoreCase) : -1;
            }
        }
        return false;
    }

    // Letters, digits, '_', the apostrophe and '$' count as part of a word.
    private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '\'' || c == '$';

    private static bool StartsWith(string text, int at, string tag)
        => string.Compare(text, at, tag, 0, tag.Length, StringComparison.OrdinalIgnoreCase) == 0;
}
