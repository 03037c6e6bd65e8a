// Stand-in for Valheim's Localization, written from DemigodPanel's callers: a word table per language
// (the vanilla English words, plus what mods add) and the $token replacement.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

public class Localization
{
    // Null until the game has loaded a language (the main menu); host: set with new Localization().
    public static Localization instance;

    private const string Ends = " (){}[]+-!?/\\&%,.:-=<>\n";

    private string m_language = "English";
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public Localization() => SetupLanguage("English");

    public string GetSelectedLanguage() => m_language;

    // host: the player picks a language.
    public void SetLanguage(string language) => SetupLanguage(language);

    /// <summary>
    /// Loads a language: the vanilla English words (the game ships only those here); mods add theirs after.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool SetupLanguage(string language)
    {
        m_language = language;
        m_translations.Clear();
        Vanilla.AddEnglish(m_translations);
        return true;
    }

    /// <summary>Adds or replaces a word; the key is without the '$'.</summary>
    public void AddWord(string key, string text) => m_translations[key] = text;

    /// <summary>The word's text, or "[word]" when the table has none.</summary>
    public string Translate(string word) =>
        m_translations.TryGetValue(word, out string text) ? text : "[" + word + "]";

    /// <summary>Every "$word" replaced; a word runs up to a space, a bracket, punctuation or the end.</summary>
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('$') < 0) return text;
        var sb = new StringBuilder(text.Length + 16);
        int i = 0;
        while (i < text.Length)
        {
            int dollar = text.IndexOf('$', i);
            if (dollar < 0) { sb.Append(text, i, text.Length - i); break; }
            sb.Append(text, i, dollar - i);
            int end = dollar + 1;
            while (end < text.Length && Ends.IndexOf(text[end]) < 0 && text[end] != '$') end++;
            if (end == dollar + 1) sb.Append('$');
            else sb.Append(Translate(text.Substring(dollar + 1, end - dollar - 1)));
            i = end;
        }
        return sb.ToString();
    }
}
