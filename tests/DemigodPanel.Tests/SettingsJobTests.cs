/*
 * Tests the settings lifecycle: moving older numbered config sections into the new layout, the
 * one-time upgrade, delayed saving on a worker thread, and flushing on quit and on joining a
 * world. It also covers retrying after an IO error, reloading outside edits while ignoring the
 * plug-in's own writes, translation loading and merging, dedicated servers and the ND version
 * check. Most tests seed the .cfg through Session's prepare callback before the plug-in loads,
 * then read the file back with Value to see what was actually written. Timing tests play frames
 * and call Session.Settle before reading the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace DemigodPanel.Tests
{
    // Config migration and upgrade, batched saving, the file watcher, translations, server and ND version.
    public class SettingsJobTests
    {
        /// <summary>
        /// Put in front of seeded files so that they read as written by the older plug-in; the
        /// migration and upgrade tests expect both steps to act on such files.
        /// </summary>
        private const string OldHeader = "## Settings file was created by plugin NorseDemigodsUI v0.10.2\n\n";

        /// <summary>
        /// Returns the callback that Session runs with its directory; it writes the given text as
        /// the plug-in's .cfg, named from Plugin.Guid.
        /// </summary>
        private static Action<string> Cfg(string text) => dir => File.WriteAllText(Path.Combine(dir, Plugin.Guid + ".cfg"), text);

        /// <summary>The value the .cfg file holds for section/key, as written.</summary>
        private static string Value(Session game, string path)
        {
            // Splits at the first '/': "06 - Diagnostics/Enabled" gives section "06 - Diagnostics"
            // and key "Enabled". A path with no '/' makes Substring throw.
            string section = null, wanted = path.Substring(0, path.IndexOf('/')), key = path.Substring(path.IndexOf('/') + 1);
            foreach (string line in File.ReadAllLines(game.Cfg))
            {
                // A header line sets the current section. A key matches only when " = " follows
                // it, so "Scale" never matches "Scale Mode"; "Scale = 1.5" returns "1.5" by
                // skipping 5 + 3 characters.
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (section == wanted && line.StartsWith(key + " = ")) return line.Substring(key.Length + 3);
            }
            // Absent keys give null, which fails any Assert.Equal against a written value.
            return null;
        }

        // ---- migration ----

        [Fact]
        public void AnOlderConfigMovesIntoTheNewSections()
        {
            // Seeds the older layout, with single-digit section numbers and the old Offset name.
            using var game = new Session(prepare: Cfg(OldHeader
                + "[1 - General]\nEnabled = true\n[3 - Panel]\nPanel Key = J\n"
                + "[4 - Ability Bar]\nShow Special Attacks = false\nScale = 2\nOffset = {\"x\":0.0,\"y\":100.0}\n"
                + "[6 - Companions]\nScale = 1.5\n[7 - Diagnostics]\nEnabled = true\n"));
            // One log line for each moved entry; the old Offset becomes Position.
            Assert.Contains(game.Log, l => l.EndsWith("Config: moved [4 - Ability Bar] Offset to [03 - Ability Bar] Position."));
            Assert.Contains(game.Log, l => l.EndsWith("Config: moved [7 - Diagnostics] Enabled to [06 - Diagnostics] Enabled."));
            // No old section is left, and Diagnostics sits in its own section like the others.
            Assert.DoesNotMatch(@"\[\d - ", File.ReadAllText(game.Cfg));
            Assert.Equal("true", Value(game, "06 - Diagnostics/Enabled"));
            Assert.Equal("1.5", Value(game, "05 - Companions/Scale"));
            // The meters get a derived position, not a copy of Offset: here the old bar's Scale 2
            // and Offset y 100 give y -12.
            Assert.Equal("{\"x\":0.0,\"y\":-12.0}", Value(game, "04 - Meters/Position"));
            // Panel Key J, carried over from [3 - Panel], opens the panel.
            Assert.Contains("DemigodPanel: shown", game.Run("key J", "show"));
        }

        [Theory]
        // The older Ability Bar layout; a value already in the new section wins, and the meters follow the bar it keeps.
        [InlineData("[03 - Ability Bar]\nScale = 1.25\n[4 - Ability Bar]\nScale = 2\nOffset = {\"x\":0.0,\"y\":100.0}\nMeter Style = NorseDemigods\n[5 - Diagnostics]\nEnabled = false\n",
            "03 - Ability Bar/Scale=1.25", "04 - Meters/Meter Style=NorseDemigods", "04 - Meters/Scale=1.25", "04 - Meters/Position={\"x\":0.0,\"y\":30.0}")]
        // A file that has the older Meters section keeps its own meters.
        [InlineData("[4 - Ability Bar]\nScale = 2\n[5 - Meters]\nOffset = {\"x\":0.0,\"y\":40.0}\n",
            "03 - Ability Bar/Scale=2", "04 - Meters/Scale=1", "04 - Meters/Position={\"x\":0.0,\"y\":40.0}")]
        [InlineData("[03 - Ability Bar]\nScale = 2\n[04 - Meters]\nPosition = {\"x\":0.0,\"y\":30.0}\n",
            "04 - Meters/Scale=1", "04 - Meters/Position={\"x\":0.0,\"y\":30.0}")]
        public void MigrationKeepsNewValuesAndDerivesMetersOnlyForFilesWithoutThem(string file, params string[] expected)
        {
            // Each expected entry reads "section/key=value" and is split at the first '='. For
            // example, "04 - Meters/Scale=1.25" checks path "04 - Meters/Scale" for value "1.25".
            using var game = new Session(prepare: Cfg(OldHeader + file));
            foreach (string e in expected)
                Assert.Equal(e.Substring(e.IndexOf('=') + 1), Value(game, e.Substring(0, e.IndexOf('='))));
            // Matches '[' followed by a single digit and " - ", so old headers like "[4 - " fail
            // the test while "[04 - " does not.
            Assert.DoesNotMatch(@"\[\d - ", File.ReadAllText(game.Cfg));
        }

        // ---- upgrade ----

        [Fact]
        public void RunestoneRequiredIsSwitchedOnOnceByTheUpgrade()
        {
            // Holds the file as the first session left it, so the second start sees exactly what
            // was saved.
            string saved;
            using (var game = new Session(prepare: Cfg(OldHeader + "[02 - Runestone]\nRunestone Required = false\n")))
            {
                Assert.Contains(game.Log, l => l.Contains("Runestone Required was switched on by the 0.11.5 update."));
                Assert.Equal("true", Value(game, "02 - Runestone/Runestone Required"));
                // The user turns it off again after the upgrade; quit writes that to disk.
                game.Run("set 02_-_Runestone/Runestone_Required false", "quit");
                saved = File.ReadAllText(game.Cfg);
            }
            // Starting from the saved file must not repeat the upgrade or overwrite the user's
            // false.
            using var again = new Session(prepare: Cfg(saved));
            Assert.DoesNotContain(again.Log, l => l.Contains("Runestone Required was switched on"));
            Assert.Equal("false", Value(again, "02 - Runestone/Runestone Required"));
        }

        // ---- batched saving ----

        [Fact]
        public void ChangesAreWrittenOnceASecondAfterTheLastOnAWorkerAndOnQuit()
        {
            // Diagnostics is on in the seeded file; the test later looks for the [DGP-SAVE] log
            // line.
            using var game = new Session(prepare: Cfg("[06 - Diagnostics]\nEnabled = true\n"));
            // The second change restarts the one-second wait, so 15 frames after it the file still
            // holds the default 1; 10 more frames pass the wait.
            game.Run("set 03_-_Ability_Bar/Scale 1.5", "frames 10", "set 03_-_Ability_Bar/Scale 1.75", "frames 15");
            Session.Settle();
            Assert.Equal("1", Value(game, "03 - Ability Bar/Scale"));
            game.Run("frames 10");
            Session.Settle();
            Assert.Equal("1.75", Value(game, "03 - Ability Bar/Scale"));
            // Two changes, one write, and it ran off the game thread.
            Assert.Single(game.Log, l => l.Contains("[DGP-SAVE]") && l.Contains("on a worker thread"));
            // Quit writes at once, with no frames played.
            game.Run("set 03_-_Ability_Bar/Scale 1.25", "quit");
            Assert.Equal("1.25", Value(game, "03 - Ability Bar/Scale"));
        }

        [Fact]
        public void JoiningAWorldWaitsForTheWriteInFlight()
        {
            using var game = new Session();
            using var gate = new ManualResetEventSlim();
            // Queues a save with an action that waits on the gate for up to 3000 ms, so the write
            // stays in flight.
            ConfigSaver.Request(Plugin.Instance.Config, () => gate.Wait(3000));
            // 25 frames pass the save delay, so the write has started and is blocked.
            game.Run("frames 25");
            Assert.True(ConfigSaver.Writing);
            // Its own thread, not the pool's: the pool may be short of threads on a small machine.
            new Thread(() => { Thread.Sleep(200); gate.Set(); }).Start();
            // The gate opens 200 ms later from another thread. Writing is false afterwards only if
            // Start waited for the write to finish before returning.
            ZNet.instance.Start();
            Assert.False(ConfigSaver.Writing);
        }

        [Fact]
        public void ASaveThatMeetsAnIoErrorIsRetriedFromTheGameThread()
        {
            using var game = new Session();
            // A plain file now stands where the config directory was, so the save fails with an IO
            // error.
            Directory.Delete(game.Dir, true);
            File.WriteAllText(game.Dir, "in the way");
            game.Run("set 03_-_Ability_Bar/Scale 1.5", "frames 25");
            Session.Settle();
            // The failure is logged and postponed, and the change is kept.
            Assert.Contains(game.Log, l => l.Contains("Config save postponed"));
            File.Delete(game.Dir);
            Directory.CreateDirectory(game.Dir);
            // With the directory back, the postponed save is written on the next frames.
            game.Run("frames 25");
            Session.Settle();
            Assert.Equal("1.5", Value(game, "03 - Ability Bar/Scale"));
        }

        // ---- watching ----

        /// <summary>Plays frames until the file watcher's signal has been seen; the kernel's signals come when they come.</summary>
        private static void WaitFor(Session game, Func<bool> seen)
        {
            // Waits at most 20 seconds, playing one frame every 20 ms so the plug-in can act on
            // the signal from the game thread.
            var timer = Stopwatch.StartNew();
            while (!seen() && timer.ElapsedMilliseconds < 20000)
            {
                Thread.Sleep(20);
                game.Run("frames 1");
            }
            Assert.True(seen(), "the file watcher's signal never came");
        }

        [Fact]
        public void AnOutsideEditIsReloadedAndOurOwnWritesAreNot()
        {
            using var game = new Session();
            // Records the thread the setting change runs on, to show the reload is applied on the
            // test's game thread and not on the watcher's.
            int appliedOn = 0;
            Plugin.PanelKey.SettingChanged += (_, _) => appliedOn = Environment.CurrentManagedThreadId;
            // A new length as well as a new write time: an edit within the clock's tick of our last save is still seen.
            File.WriteAllText(game.Cfg, File.ReadAllText(game.Cfg).Replace("Panel Key = K", "Panel Key = F2"));
            // The log line names the plug-in's cfg file.
            WaitFor(game, () => game.Log.Any(l => l.Contains("Reloading com.solvono.norsedemigodsui.cfg")));
            Assert.Equal(Environment.CurrentManagedThreadId, appliedOn);
            Assert.Contains("DemigodPanel: shown", game.Run("key F2", "show"));

            // Our own save: a watcher of the test's own sees its signal, and the plug-in's gets frames to act on it.
            using var seen = new ManualResetEventSlim();
            // LastWrite and Size together catch the plug-in's save however it changes the file.
            using var own = new FileSystemWatcher(game.Dir, Path.GetFileName(game.Cfg)) { NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size };
            own.Changed += (_, _) => seen.Set();
            own.EnableRaisingEvents = true;
            game.Run("set 03_-_Ability_Bar/Scale 1.5", "frames 25");
            Session.Settle();
            Assert.True(seen.Wait(20000));
            // Ten frames 20 ms apart give the plug-in time to react to its own save. The Single
            // below shows it reloaded only for the outside edit.
            for (int i = 0; i < 10; i++) { Thread.Sleep(20); game.Run("frames 1"); }
            Assert.Equal("1.5", Value(game, "03 - Ability Bar/Scale"));
            Assert.Single(game.Log, l => l.Contains("Reloading"));
        }

        [Fact]
        public void ADamagedFileIsReportedNotApplied()
        {
            using var game = new Session();
            // The appended entry cannot be parsed, so the file is reported as unreadable and Scale
            // 3 is never applied.
            File.AppendAllText(game.Cfg, "\n[03 - Ability Bar]\nSc\"ale = 3\n");
            WaitFor(game, () => game.Warnings.Any());
            Assert.Contains(game.Warnings, l => l.Contains("Could not read com.solvono.norsedemigodsui.cfg; check its entries."));
            Assert.Contains("DemigodAbilityBar: shown\n", game.Run("god Thor", "show"));   // at its normal size, not Scale 3
        }

        // ---- translations ----

        [Fact]
        public void AUserTranslationShowsAndABadNameIsSkipped()
        {
            // The option callback sets the game language, and Translations lays out the given
            // files. "Hun-gar" is refused as a language name.
            using var game = new Session(o => o.Language = "Hungarian",
                Session.Translations(("Hungarian.json", "{ \"dgp_tab_perks\": \"Előnyök\" }"), ("Hun-gar.json", "{}")));
            // The count is of keys the file adds.
            Assert.Contains(game.Log, l => l.EndsWith("Loaded Hungarian translation: Hungarian.json (1 new lines)"));
            Assert.Contains(game.Warnings, l => l.Contains("'Hun-gar' is not a language name."));
            string shown = game.Run("key K", "show");
            Assert.Contains("Előnyök", shown);
            // Keys the file does not translate keep their English text.
            Assert.Contains("Pantheon", shown);
        }

        [Fact]
        public void FilesOfOneLanguageMergeInNameOrderWithAWarning()
        {
            // Files merge in name order: Polish.json, then Polish.yml, then Polish/tabs.yaml.
            // Polish.yml's perks value replaces the JSON one, but it adds no new key, hence "no
            // new lines".
            using var game = new Session(o => o.Language = "Polish", Session.Translations(
                ("Polish.yml", "dgp_tab_perks: PerksFromYml\n"),
                ("Polish.json", "{ \"dgp_tab_perks\": \"PerksFromJson\", \"dgp_tab_pantheon\": \"PantheonFromJson\" }"),
                ("Polish/tabs.yaml", "dgp_tab_abilities: 'AbilitiesFromFolder'\n")));
            Assert.Contains(game.Warnings, l => l.Contains("Two Polish translations: 'Polish.json' and 'Polish.yml'."));
            // Each warning pairs a file with the one read just before it.
            Assert.Contains(game.Warnings, l => l.Contains("Two Polish translations: 'Polish.yml' and 'tabs.yaml'."));
            Assert.Contains(game.Log, l => l.Contains("Read Polish translation: Polish.yml (no new lines;"));
            string shown = game.Run("key K", "show");
            Assert.Contains("PerksFromYml", shown);
            Assert.Contains("PantheonFromJson", shown);
            Assert.Contains("AbilitiesFromFolder", shown);
        }

        [Fact]
        public void OversizedAndUnreadableFilesAreSkippedAndTheRestLoad()
        {
            // Czech is 4 MiB plus one character, above the size limit. Danish is given null
            // content, which the test expects to be reported as unreadable.
            using var game = new Session(o => o.Language = "Finnish", Session.Translations(
                ("Czech.json", new string(' ', 4 * 1024 * 1024 + 1)),
                ("Danish.json", null),
                ("Finnish.json", "{ \"dgp_tab_perks\": \"EdutFinnish\" }")));
            Assert.Contains(game.Warnings, l => l.Contains("Skipped 'Czech.json': it is far larger than a translation should be"));
            Assert.Contains(game.Warnings, l => l.Contains("Could not read the translation 'Danish.json'; it is ignored."));
            // Exactly these two warnings; the Finnish file loads without any.
            Assert.Equal(2, game.Warnings.Count());
            Assert.Contains("EdutFinnish", game.Run("key K", "show"));
        }

        // ---- server and version ----

        [Fact]
        public void ADedicatedServerRunsNothingAndWritesNoConfig()
        {
            // Headless starts the session as a dedicated server.
            using var game = new Session(o => o.Headless = true);
            Assert.Contains(game.Log, l => l.EndsWith("NorseDemigodsUI 0.11.5 is client-only; it does nothing on a dedicated server."));
            Assert.Contains("DemigodPanel: none", game.Run("key K", "show"));
            game.Run("quit");
            // No config file is written, even by quit.
            Assert.False(File.Exists(game.Cfg));
        }

        /// <summary>
        /// 1.8.9 fits the 1.8.x build and loads quietly; 1.9.4 still loads but warns.
        /// </summary>
        [Theory]
        [InlineData("1.8.9", false)]
        [InlineData("1.9.4", true)]
        public void NorseDemigodsVersionDecidesLoadingAndWarning(string version, bool warns)
        {
            using var game = new Session(o => o.NdVersion = version);
            Assert.Contains(game.Log, l => l.EndsWith("NorseDemigodsUI 0.11.5 loaded."));
            Assert.Equal(warns, game.Warnings.Any(l => l.Contains("Built for Norse Demigods 1.8.x, found " + version + ".")));
        }
    }
}
