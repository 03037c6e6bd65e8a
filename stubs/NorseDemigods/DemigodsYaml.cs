// Part of the Norse Demigods stand-in: it reads an optional Demigods.yaml beside NorseDemigods.cfg, in the
// stand-in's own format (not Norse Demigods' file), so that a server's changed god kit can be tried:
//
//   # Surtr without Titan Legs and without his surtlings
//   Surtr:
//     - AbilityFireball
//     - AttributeFlameBody
//
// A god's name and a colon, then its whole kit, one power a line: the class name of an ability or a trait
// from the shipped roster (an ability keeps the input and properties it ships with). A named god's list
// replaces its kit; every other god keeps its own. A line that can't be read is warned about and skipped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Logging;

namespace NorseDemigods
{
    internal static class DemigodsYaml
    {
        private static readonly ManualLogSource Log = new ManualLogSource("Norse Demigods");

        /// <summary>Changes the kits of the gods that Demigods.yaml names; shipped holds each god's shipped kit.</summary>
        internal static void Apply(List<DemigodDefaults> gods, Dictionary<string, (DemigodAbility[], DemigodAttribute[])> shipped)
        {
            string path = Path.Combine(Paths.ConfigPath, "Demigods.yaml");
            if (!File.Exists(path)) return;
            string[] lines = File.ReadAllLines(path);
            DemigodDefaults god = null;
            bool skipping = false;   // the items of a god that isn't there
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Split('#')[0].TrimEnd(), text = line.Trim();
                if (text.Length == 0) continue;
                if (!char.IsWhiteSpace(line[0]) && text.EndsWith(":"))
                {
                    string name = text.TrimEnd(':').Trim();
                    god = gods.Find(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
                    skipping = god == null;
                    if (god == null) { Warn(i, "no god named " + name); continue; }
                    god.DefaultAbilities = new List<DemigodAbility>();
                    god.DefaultAttributes = new List<DemigodAttribute>();
                }
                else if (char.IsWhiteSpace(line[0]) && text.StartsWith("- ") && (god != null || skipping))
                {
                    if (god != null && !Add(god, text.Substring(2).Trim(), shipped))
                        Warn(i, "no power " + text.Substring(2).Trim() + " in the shipped roster");
                }
                else Warn(i, "neither a god's name nor a '- power' line under one");
            }
        }

        // The power as the god ships it, else as the first god that has it ships it.
        private static bool Add(DemigodDefaults god, string power, Dictionary<string, (DemigodAbility[], DemigodAttribute[])> shipped)
        {
            foreach (var (abilities, traits) in shipped.Where(k => k.Key == god.Name).Concat(shipped).Select(k => k.Value))
            {
                DemigodAbility ability = Array.Find(abilities, a => a.GetType().Name == power);
                if (ability != null) { god.DefaultAbilities.Add(ability); return true; }
                DemigodAttribute trait = Array.Find(traits, t => t.GetType().Name == power);
                if (trait != null) { god.DefaultAttributes.Add(trait); return true; }
            }
            return false;
        }

        private static void Warn(int line, string what) =>
            Log.LogWarning("Demigods.yaml line " + (line + 1) + ": " + what + "; skipped.");
    }
}
