using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DemigodPanel.Runestone;
using DemigodPanel.Nd;
using DemigodPanel.Diagnostics;
using DemigodPanel.Logic;
using DemigodPanel.Ui;
using AcceptableValueRange = BepInEx.Configuration.AcceptableValueRange<float>;
using AcceptableIntRange = BepInEx.Configuration.AcceptableValueRange<int>;

namespace DemigodPanel
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency(Jotunn.Main.ModGuid,
        BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(NdBridge.NdGuid,
        NdBridge.NdMinVersion)]
    [BepInDependency(PovTree.PovGuid, BepInDependency.DependencyFlags.SoftDependency)]
    [NetworkCompatibility(CompatibilityLevel.NotEnforced,
        VersionStrictness.None)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.solvono.norsedemigodsui";
        public const string Name = "NorseDemigodsUI";
        public const string Version = "0.11.5";

        // Section names; the numbers keep them in this order in the file.
        private const string General = "01 - General";
        private const string Runestone = "02 - Runestone";
        private const string Bar = "03 - Ability Bar";
        private const string MetersSection = "04 - Meters";
        private const string Companions = "05 - Companions";
        internal const string DiagnosticsSection = "06 - Diagnostics";

        internal static Plugin Instance { get; private set; }
        internal static ManualLogSource Log { get; private set; }

        // ---- config ----
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> RunestoneRequired;
        internal static ConfigEntry<bool> InfusionSpoilers;
        internal static ConfigEntry<bool> ShowInItemTooltips;
        internal static ConfigEntry<bool> ShowInCraftingWindow;
        internal static ConfigEntry<KeyboardShortcut> PanelKey;
        internal static ConfigEntry<float> PanelScale;

        internal static ConfigEntry<bool> ShowAbilityBar;
        internal static ConfigEntry<bool> ShowSpecialAttacks;
        internal static ConfigEntry<bool> HideWhileBuilding;
        internal static ConfigEntry<Vector2> BarOffset;
        internal static ConfigEntry<float> BarScale;

        internal static ConfigEntry<MeterStyle> Meters;
        internal static ConfigEntry<bool> ShowEnergyBar;
        internal static ConfigEntry<bool> ShowXpBar;
        internal static ConfigEntry<bool> HideMetersWhileBuilding;
        internal static ConfigEntry<bool> ShowCompanionBars;
        internal static ConfigEntry<Vector2> CompanionsOffset;
        internal static ConfigEntry<float> CompanionsScale;
        internal static ConfigEntry<Vector2> MetersOffset;
        internal static ConfigEntry<float> MetersScale;
        internal static ConfigEntry<int> EnergyBarWidth;
        internal static ConfigEntry<int> XpBarWidth;
        internal static ConfigEntry<int> CompanionBarWidth;

        private Harmony _harmony;
        private GameObject _uiRoot;
        private ConfigWatcher _watcher;

        private void Awake()
        {
            Instance = this;
            // Log is set before the headless check so the early return can still log.
            Log = Logger;

            // Returning before BindConfig means a server never creates or rewrites this mod's
            // config file.
            if (GUIManager.IsHeadless())
            {
                // The panel, the tooltips and the bar are all client drawing.
                enabled = false;
                Log.LogInfo(Name + " " + Version
                    + " is client-only; it does nothing on a dedicated server.");
                return;
            }

            BindConfig();
            Loc.Register();

            // The Harmony id is the plugin Guid, which is what lets OnDestroy remove exactly these
            // patches.
            _harmony = new Harmony(Guid);
            // One hook per feature, each answering for itself: when a hook
            // cannot attach, that feature goes quiet and says so, and the rest
            // of the mod stays up.
            Hook(typeof(NdEvents), "god change events (a 10/s check takes over)");
            Hook(typeof(GodChosenMessage),
                "the god chosen message");
            Hook(typeof(NdMeterVisibility), "hiding its meters at god setup");
            Hook(typeof(StatusIcons.CooldownHook), "cooldown icons");
            Hook(typeof(StatusIcons.WolfHook), "the wolf's status icon");
            Hook(typeof(StatusIcons.ShieldHook), "the elemental shield's status icon");
            Hook(typeof(RunestoneRules.SpawnGiftHook), "the runestone spawn gift");
            Hook(typeof(RunestoneRules.OldRunestoneHook), "opening the panel from an old runestone");
            Hook(typeof(HuginTip), "the Hugin tip");
            Hook(typeof(ConfigSaveFence), "waiting for a config save when joining or leaving a world");
            Hook(typeof(ItemGodTip.TooltipHook), "your god's section in item tooltips");

            // The UI waits for Jötunn's custom GUI. Building it here in Awake would find no GUI
            // root yet.
            GUIManager.OnCustomGUIAvailable += BuildUi;

            Step(RunestoneRules.Init, "the runestone rules");
            Step(CheckNdVersion, "the version check");
            Step(NdBridge.Init, "god switching from the panel");
            // Each Step is isolated like the hooks: a throw logs a warning and the remaining steps
            // still run.
            Step(PovTree.Init, "hiding the HUD under Path of Valheiman's skill tree");

            Log.LogInfo(Name + " " + Version + " loaded.");
        }

        private void BindConfig()
        {
            // The file is read once, here. Writing is batched through
            // ConfigSaver below, so nothing bothers a scroll or a click. A
            // change made in the file or by hand is picked up too: the
            // watcher re-reads it, and a value changed through the Configuration
            // Manager arrives through its own event.
            Config.SaveOnConfigSet = false;

            // Who already had a config, before we bind anything: the first
            // bind of a key writes it to the file, so reading afterwards would
            // find every key and look like a 0.11.x install.
            ConfigMigration migration = new ConfigMigration(Config);
            // An unreadable file counts as already having the newer sections. The
            // copy-from-the-ability-bar step below then leaves the meter defaults alone instead of
            // guessing from a file it could not inspect.
            bool has011Sections = !migration.CanRead
                || migration.InFile(MetersSection, "Position")
                || migration.InFile("5 - Meters", "Offset");

            Enabled = Bind(General, "Enabled", true,
                "Turns the whole mod on or off: the ability bar, the Energy, "
                + "XP and companion bars, the Demigod panel and your god's "
                + "section in tooltips. Only affects you.");

            PanelKey = Bind(General, "Panel Key",
                new KeyboardShortcut(KeyCode.K),
                "Opens and closes the Demigod panel. Norse Demigods uses P "
                + "for its Teleport ability by default.");

            PanelScale = Bind(General, "Panel Scale", 1f,
                "Size of the Demigod panel. 1 already fits it to your "
                + "screen, so raise or lower this only to taste. The panel "
                + "is never allowed to grow past the edges of the screen.",
                new AcceptableValueRange(0.5f, 1.5f));

            ShowInItemTooltips = Bind(General, "Show In Item Tooltips", true,
                "Adds what your god does with a weapon, shield or armor "
                + "piece to its tooltip when you hover it. Only affects "
                + "you.");

            ShowInCraftingWindow = Bind(General, "Show In Crafting Window",
                false,
                "Adds the same section to the item description in the "
                + "crafting window. Off by default: long descriptions may "
                + "not fit that window without a crafting UI mod that "
                + "scrolls it. Only affects you.");

            InfusionSpoilers = Bind(General, "Infusion Spoilers", false,
                "Off: how to infuse each god's abilities is a riddle. On: "
                + "the panel names the exact item, its recipe and the "
                + "workstation. Only affects you.");

            RunestoneRequired = Bind(Runestone, "Runestone Required", true,
                "On: Norse Demigods gives the runestone when you spawn "
                + "without a god and it can be crafted, and using it opens "
                + "the Demigod panel. Off: you get no runestone and can't "
                + "craft one. Either way you can choose and change gods in "
                + "the panel. Only affects you.");

            ShowAbilityBar = Bind(Bar, "Show Ability Bar", true,
                "Shows your god's abilities, keys, costs and cooldowns above "
                + "the bottom of the screen.");

            ShowSpecialAttacks = Bind(Bar, "Show Special Attacks", true,
                "Adds small slots for weapon special attacks and Teleport "
                + "after the four ability slots.");

            HideWhileBuilding = Bind(Bar, "Hide While Building", true,
                "Hides the ability bar while a build tool is in hand, where "
                + "Valheim's own building panel covers the bottom of the "
                + "screen. Covers the hammer, hoe and cultivator and any build tool added by another mod. The bar comes back as soon as you put the "
                + "tool away, and stays up while you drag it into place.");

            BarScale = Bind(Bar, "Scale", 1f,
                "Size of the ability bar (1 = normal).",
                new AcceptableValueRange(0.5f, 2f));

            BarOffset = Bind(Bar, "Position", new Vector2(0f, 75f),
                "The bar's centre, in UI units from the bottom centre of "
                + "the screen. Set it by dragging the bar while the "
                + "inventory or the menu is open.",
                advanced: true);

            // Meters have their own section, with their own scale and
            // position.

            Meters = Bind(MetersSection, "Meter Style", MeterStyle.DemigodPanel,
                "DemigodPanel: our Energy, XP and companion bars replace "
                + "Norse Demigods' meters. NorseDemigods: Norse Demigods' "
                + "own meters, and ours are off.");

            ShowEnergyBar = Bind(MetersSection, "Show Energy Bar", true,
                "Shows the Energy bar (Meter Style DemigodPanel).");

            ShowXpBar = Bind(MetersSection, "Show XP Bar", true,
                "Shows the XP bar (Meter Style DemigodPanel).");

            HideMetersWhileBuilding = Bind(MetersSection, "Hide While Building",
                true,
                "Hides the Energy and XP bars while a build tool is in hand, "
                + "where Valheim's own building panel covers the bottom of the "
                + "screen. Works like the same setting for the ability bar.");

            MetersScale = Bind(MetersSection, "Scale", 1f,
                "Size of the Energy and XP bars (1 = normal).",
                new AcceptableValueRange(0.5f, 2f));

            MetersOffset = Bind(MetersSection, "Position", new Vector2(0f, 19f),
                "The Energy and XP bars' centre, in UI units from the bottom "
                + "centre of the screen. Set it by dragging the bars while "
                + "the inventory or the menu is open.", advanced: true);

            EnergyBarWidth = Bind(MetersSection, "Energy Bar Width", 216,
                "Width of the Energy bar, in UI units (before Scale).",
                new AcceptableIntRange(80, 600), advanced: true);

            XpBarWidth = Bind(MetersSection, "XP Bar Width", 216,
                "Width of the XP bar, in UI units (before Scale).",
                new AcceptableIntRange(80, 600), advanced: true);

            ShowCompanionBars = Bind(Companions, "Show Companion Bars", true,
                "Shows bars for your wolf, minions, necks, Stone Golem and "
                + "surtlings (Meter Style DemigodPanel).");

            CompanionsScale = Bind(Companions, "Scale", 1f,
                "Size of the companion bars (1 = normal).",
                new AcceptableValueRange(0.5f, 2f));

            CompanionsOffset = Bind(Companions, "Position",
                new Vector2(-96f, 120f),
                "The companion bars' lower-left corner, in UI units from the "
                + "bottom centre of the screen. Set it by dragging the bars "
                + "while a companion is out and the inventory or the menu is "
                + "open.",
                advanced: true);

            CompanionBarWidth = Bind(Companions, "Bar Width", 156,
                "Width of each companion bar, in UI units (before Scale; the "
                + "icon is extra).",
                new AcceptableIntRange(80, 400), advanced: true);

            Perf.Bind(Config, DiagnosticsSection);

            Migrate(migration);

            // A config from before the Meters section takes the meters' scale
            // and position from the ability bar's.
            if (!has011Sections)
            {
                MetersScale.Value = BarScale.Value;
                // The meters sit 56 UI units below the bar, scaled with it. With the defaults
                // (scale 1, bar at 0,75) this gives 0,19, the Meters default. With scale 2 and the
                // bar at 0,100 it gives 0,-12.
                MetersOffset.Value = BarOffset.Value + new Vector2(0f, -56f * BarScale.Value);
            }

            // Switched on once, by this update's own rules (see ConfigUpgrade).
            if (ConfigUpgrade.TurnRunestoneOn(
                FirstLine(Config.ConfigFilePath), RunestoneRequired.Value))
            {
                // SaveOnConfigSet is off, so this assignment is only written by the Config.Save
                // call below.
                RunestoneRequired.Value = true;
                Log.LogInfo("Runestone Required was switched on by the 0.11.5 "
                    + "update. Set it to false in the config to turn it off.");
            }

            // One save writes the loaded file with every new key and the new
            // section order, so nothing is left stale.
            Config.Save();

            // Watching starts only now. The watcher records the file state as
            // it begins, and everything above wrote that file lines ago: an
            // earlier watcher would have reloaded the file and erased a value
            // changed through the Configuration Manager in that window.
            _watcher = new ConfigWatcher(Config);

            // Changing Runestone Required re-applies the runestone rules at once. It does not wait
            // for the next world load.
            RunestoneRequired.SettingChanged += OnRunestoneSetting;
            // The spoilers switch changes the tooltip text every open window
            // draws, so they must be asked again right away.
            InfusionSpoilers.SettingChanged += OnTextSetting;
        }

        private static string FirstLine(string path)
        {
            // A missing or unreadable file gives null instead of an exception. ConfigUpgrade
            // receives that null as the header.
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }

                using (var reader = new StreamReader(path))
                {
                    return reader.ReadLine();
                }
            }
            catch (Exception e)
            {
                Log.LogDebug("Could not read the config header: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// This subscribes only to the spoilers switch. Other settings are read where they are
        /// used.
        /// </summary>
        private static void OnTextSetting(object sender, EventArgs e)
            => NdEvents.MarkConfigChanged();

        private ConfigEntry<T> Bind<T>(string section, string key, T value,
            string description, AcceptableValueBase range = null,
            bool advanced = false)
            => Config.BindConfigInOrder(section, key, value, description,
                false, false, true, range, null,
                advanced ? new ConfigurationManagerAttributes { IsAdvanced = true } : null);

        /// <summary>
        /// Each entry is listed under every older section that once held it. Moves run before
        /// DropSections, so a value is read out of an old section before that section is removed.
        /// </summary>
        private void Migrate(ConfigMigration m)
        {
            // Meter keys from the older Ability Bar section.
            m.Move("4 - Ability Bar", "Meter Style", Meters);
            m.Move("4 - Ability Bar", "Show Energy Bar", ShowEnergyBar);
            m.Move("4 - Ability Bar", "Show XP Bar", ShowXpBar);
            m.Move("4 - Ability Bar", "Show Companion Bars", ShowCompanionBars);
            m.Move("4 - Ability Bar", "Companions Offset", CompanionsOffset);
            m.Move("5 - Diagnostics", "Enabled", Perf.EnabledEntry);

            // The older numbered sections.
            m.Move("1 - General", "Enabled", Enabled);
            m.Move("3 - Panel", "Panel Key", PanelKey);
            m.Move("2 - Runestone", "Runestone Required", RunestoneRequired);
            m.Move("4 - Ability Bar", "Show Ability Bar", ShowAbilityBar);
            m.Move("4 - Ability Bar", "Show Special Attacks", ShowSpecialAttacks);
            m.Move("4 - Ability Bar", "Scale", BarScale);
            m.Move("4 - Ability Bar", "Offset", BarOffset);

            // The older Meters, Companions and Diagnostics sections.
            m.Move("5 - Meters", "Meter Style", Meters);
            m.Move("5 - Meters", "Show Energy Bar", ShowEnergyBar);
            m.Move("5 - Meters", "Show XP Bar", ShowXpBar);
            m.Move("5 - Meters", "Scale", MetersScale);
            m.Move("5 - Meters", "Offset", MetersOffset);
            m.Move("5 - Meters", "Energy Bar Width", EnergyBarWidth);
            m.Move("5 - Meters", "XP Bar Width", XpBarWidth);
            m.Move("6 - Companions", "Show Companion Bars", ShowCompanionBars);
            m.Move("6 - Companions", "Scale", CompanionsScale);
            m.Move("6 - Companions", "Offset", CompanionsOffset);
            m.Move("6 - Companions", "Bar Width", CompanionBarWidth);
            m.Move("7 - Diagnostics", "Enabled", Perf.EnabledEntry);

            // "5 - Diagnostics" and "5 - Meters" both appear because two older layouts numbered
            // their sections differently.
            m.DropSections(new[] { "1 - General", "2 - Runestone", "3 - Panel", "4 - Ability Bar",
                "5 - Meters", "6 - Companions", "7 - Diagnostics", "5 - Diagnostics" });
        }

        /// <summary>One hook on or off, by the group that patches it.</summary>
        private void Hook(Type group, string feature)
        {
            try
            {
                _harmony.PatchAll(group);
            }
            catch (Exception e)
            {
                Log.LogWarning("Could not hook Norse Demigods for " + feature
                    + "; that part is off, everything else works. ("
                    + e.GetType().Name + ": " + e.Message + ")");
            }
        }

        /// <summary>
        /// One optional piece of Norse Demigods setup. A piece that does not
        /// attach is off and says so; it never stops the rest from coming up.
        /// </summary>
        private static void Step(Action step, string feature)
        {
            try { step(); }
            catch (Exception e)
            {
                Log.LogWarning("Norse Demigods setup for " + feature + " failed; "
                    + "that part is off. (" + e.GetType().Name + ": " + e.Message + ")");
            }
        }

        private static void OnRunestoneSetting(object sender, EventArgs e)
            => RunestoneRules.Apply();

        private static void CheckNdVersion()
        {
            if (Chainloader.PluginInfos.TryGetValue(NdBridge.NdGuid, out PluginInfo ndInfo))
            {
                Version v = ndInfo.Metadata.Version;
                // Only 1.8.x passes silently. Any other major or minor version logs a warning but
                // still loads.
                if (v.Major != 1 || v.Minor != 8)
                {
                    Log.LogWarning($"Built for Norse Demigods 1.8.x, found {v}. "
                        + "If something breaks, the panel switches itself off.");
                }
            }
            // NorseDemigods missing would have failed the dependency chain above,
            // so nothing more to say here.
        }

        private void BuildUi()
        {
            // The UI is built at most once, and only in the game scene. The custom GUI event can
            // fire again, for example in the main menu, and this guard drops those calls.
            if (_uiRoot != null || GUIManager.CustomGUIFront == null
                || !Utils.InMainScene())
            {
                return;
            }

            _uiRoot = new GameObject("DemigodPanel");
            _uiRoot.AddComponent<UiHost>();
        }

        private void Update()
        {
            // Batched config writes are driven from here, once per frame.
            ConfigSaver.Tick();
        }

        private void OnApplicationQuit()
        {
            // Quitting is not the same as returning to the main menu: a world
            // saved before closing the game needs its value on disc.
            ConfigSaver.FlushNow();
        }

        private void OnDestroy()
        {
            // When Awake returned early on a dedicated server, nothing was bound or subscribed. A
            // null entry marks that case, and there is nothing to undo.
            if (RunestoneRequired == null)
            {
                return;
            }

            // The pending save is flushed before the watcher is disposed and the hooks are
            // removed, so the last change still reaches the file.
            ConfigSaver.FlushNow();
            GUIManager.OnCustomGUIAvailable -= BuildUi;
            RunestoneRequired.SettingChanged -= OnRunestoneSetting;
            if (InfusionSpoilers != null)
            {
                InfusionSpoilers.SettingChanged -= OnTextSetting;
            }
            RunestoneRules.Shutdown();
            _watcher?.Dispose();
            if (_uiRoot != null)
            {
                Destroy(_uiRoot);
            }

            try
            {
                // UnpatchSelf removes only the patches made under this plugin's Guid. It leaves
                // other mods' patches on the same methods in place.
                _harmony?.UnpatchSelf();
            }
            catch (Exception e)
            {
                Log.LogError("Unpatch failed: " + e);
            }
        }
    }

    /// <summary>
    /// Loc loads the embedded English strings, then the user's translation files, and wraps token
    /// lookup and formatting.
    /// </summary>
    internal static class Loc
    {
        private const string Resource =
            "DemigodPanel.Assets.Translations.English.json";
        /// <summary>
        /// This is 4 MiB. Files above it are skipped with a warning and never read.
        /// </summary>
        private const long MaxTranslationBytes = 4L * 1024 * 1024;

        public static void Register()
        {
            // The English base is ours, so any other language falls back to it
            // (Localization returns the token itself for an unknown language).

            using (Stream stream = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(Resource))
            {
                if (stream == null)
                {
                    Plugin.Log.LogWarning("English translation resource missing.");
                }
                else
                {
                    using (var reader = new StreamReader(stream))
                    {
                        // This is added under "English" only. Other languages fall back to these
                        // strings through the localization lookup.
                        LocalizationManager.Instance.GetLocalization()
                            .AddJsonFile("English", reader.ReadToEnd());
                    }
                }
            }

            // Key names come from our own tokens.
            KeyLabel.Translate = KeyName;
            LoadFromConfig();
        }

        /// <summary>
        /// Where a translation goes: BepInEx/config/NorseDemigodsUI/Translations,
        /// in a json, yml or yaml file named after the language (Hungarian.json,
        /// Spanish.yml), or in a folder named after the language.
        /// </summary>
        internal static string ConfigFolder =>
            Path.Combine(Paths.ConfigPath, "NorseDemigodsUI", "Translations");

        private static void LoadFromConfig()
        {
            // Any failure while listing the folder switches off user translations only. The
            // embedded English file has already been added by then.
            try
            {
                LoadFolder();
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Could not read the translations folder; "
                    + "translations are off. (" + e.GetType().Name + ")");
            }
        }

        /// <summary>
        /// A language name: an upper-case letter first, then only letters and
        /// underscores, at most 32 characters.
        /// </summary>
        private static bool IsLanguageName(string name)
        {
            // The regex allows only ASCII letters and underscores. A name such as "Español" or
            // "Pt-BR" is therefore rejected, and the file is skipped with a warning.
            return !string.IsNullOrEmpty(name) && name.Length <= 32
                && char.IsUpper(name[0])
                && name.TrimEnd('_').Length > 0
                && System.Text.RegularExpressions.Regex.IsMatch(name, "^[A-Za-z_]+$");
        }

        // Reads the Translations folder: its json, yml and yaml files at the top
        // level, and one level down, in files within folders named after a
        // language. Each file is that language's, named after (or in the folder
        // of) it.
        private static void LoadFolder()
        {
            string dir = ConfigFolder;
            if (!Directory.Exists(dir))
            {
                return;
            }

            // Only one level of subfolders is scanned. Files nested deeper are never seen.
            var files = new System.Collections.Generic.List<string>(Directory.GetFiles(dir));
            foreach (string sub in Directory.GetDirectories(dir))
            {
                files.AddRange(Directory.GetFiles(sub));
            }

            // All the files are found first and read in name order, not directory
            // order: which one's value wins where two files set a token otherwise
            // depends on the disc.
            files.Sort(StringComparer.Ordinal);
            CustomLocalization loc = LocalizationManager.Instance.GetLocalization();

            // Which language's file each name was read from: two files claiming
            // one language merge token by token, in name order, and this is the
            // warning so that choice is never silent.
            var readAs = new System.Collections.Generic.Dictionary<string, string>();

            foreach (string file in files)
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                // The extension is lower-cased first, so "Hungarian.JSON" is accepted too.
                if (ext != ".json" && ext != ".yml" && ext != ".yaml")
                {
                    continue;
                }

                // A file in the top folder names its language; one in a
                // language's own folder belongs to that language, named or not.
                string language = string.Equals(Path.GetDirectoryName(file), dir, StringComparison.OrdinalIgnoreCase)
                    ? Path.GetFileNameWithoutExtension(file)
                    : Path.GetFileName(Path.GetDirectoryName(file));

                if (!IsLanguageName(language))
                {
                    Plugin.Log.LogWarning("Skipped '" + Path.GetFileName(file)
                        + "': '" + language + "' is not a language name. "
                        + "Name the file (or its folder) after the language, "
                        + "e.g. Hungarian.");
                    continue;
                }

                // A failure in one file is logged and skipped. The loop then goes on to the
                // remaining files.
                try
                {
                    var fileInfo = new FileInfo(file);
                    // The size is checked before the file is read, so an oversized file is never
                    // loaded into memory. The limit is 4 × 1024 × 1024 = 4,194,304 bytes.
                    if (fileInfo.Length > MaxTranslationBytes)
                    {
                        Plugin.Log.LogWarning("Skipped '" + Path.GetFileName(file)
                            + "': it is far larger than a translation should be ("
                            + (fileInfo.Length / 1024L) + " KB).");
                        continue;
                    }

                    string already;
                    // The warning comes before the read. The file is about to merge over the
                    // earlier one, so the earlier name is the one worth reporting.
                    if (readAs.TryGetValue(language, out already))
                    {
                        Plugin.Log.LogWarning("Two " + language + " translations: '"
                            + Path.GetFileName(already) + "' and '"
                            + Path.GetFileName(file)
                            + "'. The second wins where they disagree.");
                    }

                    // The count is taken before and after adding, so the log can tell a file that
                    // brought new tokens from one that only reworded existing ones or matched none
                    // of ours.
                    int before = loc.GetTranslations(ref language).Count;
                    string text = File.ReadAllText(file);
                    if (ext == ".json")
                    {
                        loc.AddJsonFile(language, text);
                    }
                    else
                    {
                        loc.AddYamlFile(language, text);
                    }

                    // This is recorded only after a successful add. A later duplicate warning
                    // therefore names a file that was actually read, not one that threw.
                    readAs[language] = file;
                    int added = loc.GetTranslations(ref language).Count - before;
                    if (added > 0)
                    {
                        Plugin.Log.LogInfo("Loaded " + language + " translation: "
                            + Path.GetFileName(file) + " (" + added + " new lines)");
                    }
                    else
                    {
                        Plugin.Log.LogInfo("Read " + language + " translation: "
                            + Path.GetFileName(file) + " (no new lines; either it "
                            + "only rewords existing ones, or none of its tokens "
                            + "are ours)");
                    }
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning("Could not read the translation '"
                        + Path.GetFileName(file) + "'; it is ignored. ("
                        + e.GetType().Name + ")");
                }
            }
        }

        private static string KeyName(string keyCode)
        {
            string token = "$dgp_keyname_" + keyCode;
            // The key name is looked up as a token of ours, for example $dgp_keyname_Mouse3. A
            // translation file can therefore rename keys.
            string name = T(token);

            // A missing token comes back bracketed or as itself; then there is
            // no name of ours to give.
            if (!Missing(name) && name != token)
            {
                return name;
            }
            return null;
        }

        public static string T(string token)
        {
            // Localization is null until a language has loaded, e.g. in the
            // main menu. The token itself is the better answer then.
            var loc = Localization.instance;
            // In the main menu no language has loaded yet, so raw tokens appear there.
            return loc == null ? token : loc.Localize(token);
        }

        public static string F(string token, params object[] args)
        {
            // A translation whose placeholders don't match its arguments shows
            // its plain text instead of throwing.
            string text = T(token);
            try
            {
                // An args array that is too short for the placeholders throws a FormatException,
                // and this returns the untranslated-format text as is. Extra arguments are simply
                // ignored by string.Format.
                return string.Format(text, args);
            }
            catch (FormatException)
            {
                return text;
            }
        }

        /// <summary>
        /// The label is wrapped as rich text. It only renders as yellow bold where the target text
        /// component has rich text enabled.
        /// </summary>
        public static string KeyHint(string label)
            => "[<color=yellow><b>" + label + "</b></color>]";

        public static bool Missing(string text)
            => text == null || (text.StartsWith("[") && text.EndsWith("]"));
    }

    /// <summary>
    /// Utils holds scene checks, hotkey gating, and helpers for sprites and embedded resources.
    /// </summary>
    internal static class Utils
    {
        private static GameObject _selected;
        private static InputField _field;
        private static TMP_InputField _tmpField;

        public static bool InMainScene()
        {
            return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "main";
        }

        public static bool HotkeysAllowed()
        {
            // Any open menu, inventory, store, map, text prompt, console or the Path of Valheiman
            // skill tree takes the keys. So does the case where no local player exists yet.
            if (Player.m_localPlayer == null
                || Menu.IsVisible() || InventoryGui.IsVisible()
                || StoreGui.IsVisible() || Minimap.IsOpen()
                || TextInput.IsVisible() || Console.IsVisible()
                || Minimap.InTextInput() || PovTree.IsOpen)
            {
                return false;
            }

            Chat chat = Chat.instance;
            if (chat != null && chat.HasFocus())
            {
                return false;
            }

            // A focused text box keeps its keys.
            EventSystem eventSystem = EventSystem.current;
            GameObject selected = eventSystem != null
                ? eventSystem.currentSelectedGameObject : null;
            if (selected == null)
            {
                // Clearing the cache means that when the same object is selected again later, its
                // components are looked up fresh.
                _selected = null;
                return true;
            }
            // Components are looked up again only when the selection changes. A selection that
            // stays the same reuses the cached fields every frame.
            if (selected != _selected)
            {
                _selected = selected;
                _field = selected.GetComponent<InputField>();
                _tmpField = selected.GetComponent<TMP_InputField>();
            }

            // A selected object that is not a text field, or a field that is not focused, does not
            // block hotkeys.
            return !(_field != null && _field.isFocused)
                && !(_tmpField != null && _tmpField.isFocused);
        }

        public static bool Pressed(this KeyboardShortcut shortcut)
        {
            // The main key must go down this frame with every modifier held.
            if (shortcut.MainKey == KeyCode.None
                || !ZInput.GetKeyDown(shortcut.MainKey, false))
            {
                return false;
            }

            // Extra modifiers held beyond the ones listed do not stop the shortcut from firing.
            foreach (KeyCode modifier in shortcut.Modifiers)
            {
                if (!ZInput.GetKey(modifier, false))
                {
                    return false;
                }
            }
            return true;
        }

        public static Sprite ToSprite(this Texture2D texture)
        {
            // The sprite covers the whole texture, and its pivot is at the centre.
            return texture == null
                ? null
                : Sprite.Create(texture,
                    new Rect(0f, 0f, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// An embedded resource as a byte array, or null when it is missing or
        /// could not be read whole.
        /// </summary>
        public static byte[] ReadResource(string name)
        {
            using (Stream stream = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    return null;
                }

                // Read may return fewer bytes than asked for, so the loop keeps reading until the
                // array is full or the stream ends.
                var bytes = new byte[stream.Length];
                int read = 0;
                while (read < bytes.Length)
                {
                    int chunk = stream.Read(bytes, read, bytes.Length - read);
                    if (chunk <= 0)
                    {
                        break;
                    }
                    read += chunk;
                }
                // A stream that ends early gives null instead of a partly filled array, as the
                // summary promises.
                return read == bytes.Length ? bytes : null;
            }
        }
    }
}
