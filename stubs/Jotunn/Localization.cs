// Stand-in for Jotunn's LocalizationManager and CustomLocalization, written from DemigodPanel's callers: Loc adds
// the embedded English file and the user's JSON/YAML translations and counts a language's live table,
// GodChosenMessage rewrites and restores one token in Norse Demigods' table, NdBridge asks it for a token. Every
// translation for the language the game shows (or English, where that language has none) is fed to Valheim's
// Localization through AddWord, and all of them again after the game sets up a language (a Harmony postfix on
// Localization.SetupLanguage, which clears its table).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Entities;

namespace Jotunn.Managers
{
    public class LocalizationManager
    {
        internal const string DefaultLanguage = "English";
        internal static readonly ManualLogSource Log = new("Jotunn");

        private readonly Dictionary<Assembly, CustomLocalization> _byAssembly = new();
        private readonly List<CustomLocalization> _all = new();
        private Localization _fed;
        private string _fedLanguage;

        private LocalizationManager()
        {
            try
            {
                new Harmony(Main.ModGuid).Patch(AccessTools.Method(typeof(Localization), nameof(Localization.SetupLanguage)),
                    postfix: new HarmonyMethod(typeof(LocalizationManager), nameof(AfterSetupLanguage)));
            }
            catch (Exception e)
            {
                Log.LogWarning("Could not follow the game's language set-up; translations reach only the current table. " + e.Message);
            }
        }

        public static LocalizationManager Instance { get; } = new LocalizationManager();

        /// <summary>The calling mod's own table: the same one on every call from that mod.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CustomLocalization GetLocalization()
        {
            Assembly caller = Assembly.GetCallingAssembly();
            lock (_all)
            {
                if (!_byAssembly.TryGetValue(caller, out CustomLocalization localization))
                    _byAssembly[caller] = localization = new CustomLocalization();
                return localization;
            }
        }

        internal void Register(CustomLocalization localization)
        {
            lock (_all) _all.Add(localization);
        }

        /// <summary>Hands one new translation to the game when it is for the language shown, or its English fallback.</summary>
        internal void Feed(string language, string token, string text)
        {
            Localization game = Localization.instance;
            if (game == null) return;
            string shown = game.GetSelectedLanguage();
            if (!ReferenceEquals(game, _fed) || shown != _fedLanguage) { FeedAll(game); return; }
            if (language == shown
                || language == DefaultLanguage && !All().Any(l => l.GetTranslations(ref shown).ContainsKey(token)))
                game.AddWord(token, text);
        }

        private static void AfterSetupLanguage(Localization __instance) => Instance.FeedAll(__instance);

        // English first, then the shown language over it.
        private void FeedAll(Localization game)
        {
            _fed = game;
            _fedLanguage = game.GetSelectedLanguage();
            string english = DefaultLanguage, shown = _fedLanguage;
            foreach (string language in new[] { english, shown }.Distinct())
            {
                string lang = language;
                foreach (CustomLocalization localization in All())
                    foreach (KeyValuePair<string, string> pair in localization.GetTranslations(ref lang).ToArray())
                        game.AddWord(pair.Key, pair.Value);
            }
        }

        private CustomLocalization[] All()
        {
            lock (_all) return _all.ToArray();
        }
    }
}

namespace Jotunn.Entities
{
    using Jotunn.Managers;

    /// <summary>One mod's translations: language -> token (without the $) -> text.</summary>
    public class CustomLocalization
    {
        // A token ends at any of these in a localized text, so a token holding one could never be looked up.
        private static readonly char[] TokenBreaks = " (){}[]+-!?/\\&%,.:=<>\n".ToCharArray();

        private readonly Dictionary<string, Dictionary<string, string>> _translations = new();

        public CustomLocalization() => LocalizationManager.Instance.Register(this);

        /// <summary>The live table of a language (changes to it are kept), or a new empty one for a language it has none of.</summary>
        public Dictionary<string, string> GetTranslations(ref string language) =>
            language != null && _translations.TryGetValue(language, out Dictionary<string, string> table)
                ? table : new Dictionary<string, string>();

        /// <summary>Adds or replaces one translation.</summary>
        public void AddTranslation(ref string language, ref string token, string translation)
        {
            if (translation == null) throw new ArgumentNullException(nameof(translation));
            if (string.IsNullOrEmpty(language) || !char.IsUpper(language[0]))
            {
                LocalizationManager.Log.LogWarning($"'{language}' is not a language name; its translations are ignored.");
                return;
            }
            string key = token != null && token.StartsWith("$") ? token.Substring(1) : token;
            if (string.IsNullOrEmpty(key) || key.IndexOfAny(TokenBreaks) >= 0)
            {
                LocalizationManager.Log.LogWarning($"Token '{token}' ({language}) is not a valid token; skipped.");
                return;
            }
            if (!_translations.TryGetValue(language, out Dictionary<string, string> table))
                _translations[language] = table = new Dictionary<string, string>();
            table[key] = translation;
            LocalizationManager.Instance.Feed(language, key, translation);
        }

        /// <summary>Adds a flat JSON object of token: text; text that is not such an object throws.</summary>
        public void AddJsonFile(string language, string fileContent)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            // A file that can't be read throws to the caller, and nothing of it is added.
            using (JsonDocument json = JsonDocument.Parse(fileContent ?? string.Empty,
                new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
            {
                if (json.RootElement.ValueKind != JsonValueKind.Object) throw new FormatException("the file is not a JSON object");
                foreach (JsonProperty property in json.RootElement.EnumerateObject())
                {
                    if (property.Value.ValueKind != JsonValueKind.String)
                        throw new FormatException($"'{property.Name}' is not a text");
                    pairs.Add(new KeyValuePair<string, string>(property.Name, property.Value.GetString()));
                }
            }
            AddAll(language, pairs);
        }

        /// <summary>Adds a flat YAML mapping of token: text (plain, 'single' or "double" quoted).</summary>
        public void AddYamlFile(string language, string fileContent)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            string[] lines = (fileContent ?? string.Empty).TrimStart('\uFEFF').Split('\n');
            // A line that can't be read throws to the caller, and nothing of the file is added.
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].TrimEnd('\r');
                string trimmed = line.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith("#") || trimmed == "---" || trimmed == "...") continue;
                if (char.IsWhiteSpace(line[0]))
                    throw new FormatException($"line {i + 1}: only one level of token: text is read");

                int at = 0;
                string key = Scalar(line, ref at, true);
                SkipSpaces(line, ref at);
                if (at >= line.Length || line[at] != ':') throw new FormatException($"line {i + 1}: no ':' after the token");
                at++;
                SkipSpaces(line, ref at);
                string value = Scalar(line, ref at, false);
                SkipSpaces(line, ref at);
                if (at < line.Length && line[at] != '#') throw new FormatException($"line {i + 1}: text after the value");
                if (value == "|" || value == ">") throw new FormatException($"line {i + 1}: multi-line texts are not read");
                pairs.Add(new KeyValuePair<string, string>(key, value));
            }
            AddAll(language, pairs);
        }

        /// <summary>The text for the token in the game's language, else in English, else what the game's own table says.</summary>
        public string TryTranslate(string word)
        {
            string token = word != null && word.StartsWith("$") ? word.Substring(1) : word;
            string shown = Localization.instance?.GetSelectedLanguage() ?? LocalizationManager.DefaultLanguage;
            string english = LocalizationManager.DefaultLanguage;
            if (token != null && (GetTranslations(ref shown).TryGetValue(token, out string text)
                                  || GetTranslations(ref english).TryGetValue(token, out text)))
                return text;
            return Localization.instance != null ? Localization.instance.Localize("$" + token) : "[" + token + "]";
        }

        private void AddAll(string language, List<KeyValuePair<string, string>> pairs)
        {
            foreach (KeyValuePair<string, string> pair in pairs)
            {
                string token = pair.Key;
                AddTranslation(ref language, ref token, pair.Value);
            }
        }

        private static void SkipSpaces(string line, ref int at)
        {
            while (at < line.Length && (line[at] == ' ' || line[at] == '\t')) at++;
        }

        // One YAML scalar from `at`: quoted, or plain up to ':' (a key) or to a ' #' comment (a value).
        private static string Scalar(string line, ref int at, bool isKey)
        {
            if (at < line.Length && (line[at] == '"' || line[at] == '\''))
            {
                char quote = line[at++];
                var sb = new StringBuilder();
                while (at < line.Length)
                {
                    char c = line[at++];
                    if (c == quote)
                    {
                        if (quote == '\'' && at < line.Length && line[at] == '\'') { sb.Append('\''); at++; continue; }
                        return sb.ToString();
                    }
                    if (c == '\\' && quote == '"' && at < line.Length)
                    {
                        char e = line[at++];
                        if (e == 'u' && at + 4 <= line.Length)
                        {
                            sb.Append((char)Convert.ToInt32(line.Substring(at, 4), 16));
                            at += 4;
                        }
                        else sb.Append(e switch { 'n' => '\n', 't' => '\t', 'r' => '\r', '0' => '\0', _ => e });
                        continue;
                    }
                    sb.Append(c);
                }
                throw new FormatException("a quoted text is not closed");
            }

            int start = at;
            if (isKey)
            {
                while (at < line.Length && !(line[at] == ':' && (at + 1 == line.Length || line[at + 1] == ' ' || line[at + 1] == '\t'))) at++;
            }
            else
            {
                while (at < line.Length && !(line[at] == '#' && at > start && char.IsWhiteSpace(line[at - 1]))) at++;
            }
            return line.Substring(start, at - start).Trim();
        }
    }
}
