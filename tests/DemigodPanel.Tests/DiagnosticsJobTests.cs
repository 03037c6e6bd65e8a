/*
 * Tests that the Diagnostics Enabled setting turns on a periodic [DGP-PERF] summary in the log and
 * a dgp_perf console command with a short and a full report. Turning the setting off silences
 * every DGP line and makes the command answer that diagnostics are off. A second test checks that
 * a slow UI event of the panel gets a DGP-HITCH line and a slow game frame a DGP-FRAME line. Both
 * tests drive the game through Session's text commands and read its Log.
 */
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using DemigodPanel.Diagnostics;
using UnityEngine;
using Xunit;

namespace DemigodPanel.Tests
{
    // Diagnostics Enabled and the dgp_perf console command. Timings are never compared with numbers.
    public class DiagnosticsJobTests
    {
        [Fact]
        public void DiagnosticsReportToTheLogAndThroughDgpPerf()
        {
            using var game = new Session();
            Assert.Equal("Unknown command dgp_perf", game.Run("console dgp_perf"));   // registered when diagnostics first turn on
            // Opening the panel with K gives it UI work to time. Running 210 frames yields exactly
            // one periodic summary, which the Single check below requires.
            game.Run("set 06_-_Diagnostics/Enabled true", "key K", "frames 210");
            Assert.Contains(game.Log, l => l.EndsWith("Diagnostics on."));
            Assert.Single(game.Log, l => l.Contains("[DGP-PERF] frames="));

            Assert.Matches(@"^\[DGP-PERF\] frames=\d+ .* \| HostFrame n=\d+ min=[\d.]+ avg=", game.Run("console dgp_perf"));
            string full = game.Run("console dgp_perf full");
            Assert.Matches(@"\n  HostFrame n=\d+ .* allocB=\d+", full);
            // The [1-9]\d* pattern rejects zero, so the full report must count at least one live
            // UI object.
            Assert.Matches(@"\n  UI objects alive: [1-9]\d*\n  Config subscriptions: \d+", full);

            game.Run("set 06_-_Diagnostics/Enabled false");
            int logged = game.Log.Count;
            game.Run("key K", "frames 210");
            Assert.DoesNotContain(game.Log.Skip(logged), l => l.Contains("[DGP-"));
            Assert.Equal("[DGP-PERF] diagnostics are off (config section Diagnostics).", game.Run("console dgp_perf"));
            // Turning diagnostics on a second time must not add a warning either; the Warnings
            // check covers the whole run, this step included.
            game.Run("set 06_-_Diagnostics/Enabled true");
            Assert.Empty(game.Warnings);
        }

        [Fact]
        public void SlowFramesOfOursAndOfTheGameAreMarked()
        {
            // The config file is written before the session starts, so diagnostics are on from
            // startup rather than through a setting change.
            using var game = new Session(prepare: dir => System.IO.File.WriteAllText(
                System.IO.Path.Combine(dir, Plugin.Guid + ".cfg"), "[06 - Diagnostics]\nEnabled = true\n"));
            game.Run("frames 2");
            // A UI event of ours that took 10 ms: its start is set back rather than the thread put to sleep.
            long start = Perf.Begin() - Stopwatch.Frequency / 100, mem = Perf.BeginMem();
            Perf.End(Perf.Scope.UiEvent, start, mem);
            game.Run("frames 1");
            Assert.Contains(game.Log, l => Regex.IsMatch(l, @"\[DGP-HITCH\] [\d.]+ ms in frame \d+:.* UiEvent=[\d.]+"));

            // This runs a game frame lasting 0.25 s, which the log must report as 250 ms. Only one
            // such line may appear.
            StandIn.RunFrame(0.25f);
            game.Run("frames 1");
            Assert.Single(game.Log, l => Regex.IsMatch(l, @"\[DGP-FRAME\] the game's frame \d+ took 250 ms \(ours: [\d.]+ ms\)\."));
        }
    }
}
