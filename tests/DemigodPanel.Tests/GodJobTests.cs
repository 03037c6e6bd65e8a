/*
 * Tests the god flow through Session commands. Opening Pantheon, clicking a god's row and then
 * Follow shows a confirm box that names the level cost and runestone use. Confirming switches the
 * god and turns the panel to Abilities. Other tests cover the level-loss preview, refused choices,
 * ND's god-chosen message (replaced while the mod is enabled), the selected language, and the bar
 * following ND hotkey and cost settings. Tests that patch ND with Harmony use the id "tests.gods",
 * and the ones that add patches remove them again in finally.
 */
using System;
using HarmonyLib;
using Xunit;

namespace DemigodPanel.Tests
{
    // Choosing and switching gods from the panel, the god-chosen message, and the UI
    // following god and Norse Demigods setting changes.
    public class GodJobTests
    {
        // Pantheon, the god's row (by its epithet), "Follow X": what the confirm box shows.
        private static string Ask(Session game, string epithet, string god) =>
            game.Run("key K", "click Pantheon", "click " + epithet, "click Follow " + god, "show");

        [Fact]
        public void ChoosingThenSwitchingGoesThroughTheConfirmBoxAndNdsPicker()
        {
            using var game = new Session();
            // With default settings the first choice costs 10 levels and one Demigod Runestone.
            // The inventory check further down confirms that the runestone was taken.
            string first = Ask(game, "the Thunderer", "Thor");
            Assert.Contains("Follow Thor?", first);
            Assert.Contains("Choosing now lowers your level by 10.", first);
            Assert.Contains("• This uses a Demigod Runestone.", first);
            Assert.Contains("You now follow Thor.", game.Run("click Yes, follow Thor"));
            // Five frames let the panel rebuild for the new god before its text is read.
            string abilities = game.Run("frames 5", "show");
            Assert.Contains("THOR", abilities);
            Assert.Contains("Lightning Strike", abilities);   // the panel turned to Abilities
            Assert.DoesNotContain("Pick a god to read about them.", abilities);
            Assert.DoesNotContain("Demigod Runestone", game.Run("inventory"));

            // The second choice comes from Abilities, so Pantheon is clicked again without
            // reopening the panel.
            string second = game.Run("click Pantheon", "click Lady of the Wilds", "click Follow Freyja", "show");
            Assert.Contains("Leave Thor for Freyja?", second);
            Assert.Contains("• You lose Thor's powers and traits.", second);
            Assert.DoesNotContain("Demigod Runestone", second);   // the first choice used it
            Assert.Contains("You now follow Freyja.", game.Run("click Yes"));
            Assert.Contains("FREYJA", game.Run("frames 5", "show"));
        }

        [Theory]
        [InlineData(10, "Your level drops from 1 to 0. Progress kept: 0%.", "Level 0")]
        [InlineData(0, "You keep level 1. Progress kept: 52%.", "Level 1")]
        public void TheSwitchPreviewIsTheLevelNdLeaves(int lost, string preview, string after)
        {
            using var game = new Session();
            // 2000 xp puts Thor at level 1 with 52% progress, as the second case shows. Losing 10
            // levels stops at 0 instead of going to -9, and progress drops to 0%. Losing 0 keeps
            // level 1 and its 52%.
            game.Run("god Thor", "set Switching/Levels_Lost_When_Switching_Demigod " + lost, "xp 2000");
            Assert.Contains(preview, Ask(game, "Lady of the Wilds", "Freyja"));
            game.Run("click Yes", "frames 5");
            // The level is matched with its indentation and line breaks, so only a whole line of
            // the shown panel counts.
            Assert.Contains("\n    " + after + "\n", game.Run("show"));
        }

        [Fact]
        public void AFirstChoiceWithNoLossAndNoRunestoneSaysItIsFree()
        {
            using var game = new Session();
            // With neither a level loss nor a runestone, the box has no cost to list.
            game.Run("set Switching/Levels_Lost_When_Switching_Demigod 0", "set Switching/Runestone_Consumable false");
            string box = Ask(game, "the Thunderer", "Thor");
            Assert.Contains("Your first choice costs nothing.", box);
            Assert.DoesNotContain("Runestone", box);
        }

        // What is refused, with the message the player sees, and the button the Pantheon shows afterwards.
        [Theory]
        [InlineData("same", "You already follow this god.", "Your god")]
        [InlineData("sealed", "You can't change god right now.", "Sealed")]
        [InlineData("busy", "Finish what you are doing first.", "Follow Thor")]
        [InlineData("failed", "Changing god failed; see the log.", "Follow Thor")]
        public void ARefusedChoiceSaysWhyAndChangesNothing(string why, string message, string button)
        {
            using var game = new Session();
            var harmony = new Harmony("tests.gods");
            try
            {
                // The confirm box is already open when each refusal is set up, so the refusal is
                // found when Yes is clicked, not when the box opens.
                Ask(game, "the Thunderer", "Thor");
                switch (why)
                {
                    case "same": game.Run("god Thor"); break;   // ND's own menu took Thor meanwhile
                    case "sealed": game.Run("set Switching/Disabled_Demigods Thor", "frames 2"); break;
                    // The player counts as busy while attacking. The flag is cleared right after
                    // the click so the following frames run normally.
                    case "busy": Player.m_localPlayer.m_inAttack = true; break;
                    case "failed":
                        // A prefix that throws makes ND's choose method fail. That produces the
                        // "failed" message and the log line checked below.
                        harmony.Patch(AccessTools.Method(typeof(NorseDemigods.CustomUI), "RunestoneMenuChooseDemigod"),
                            prefix: new HarmonyMethod(typeof(GodJobTests), nameof(Throw)));
                        break;
                }
                Assert.Equal(message, game.Run("click Yes"));
                Player.m_localPlayer.m_inAttack = false;
                string shown = game.Run("frames 5", "show");
                Assert.Contains("Pick a god to read about them.", shown);   // still on Pantheon
                Assert.Contains("\n          " + button + "\n", shown);
                // Only the "same" case ends with Thor followed, because ND chose him directly;
                // every other refusal leaves the player without a god.
                Assert.Equal(why == "same", shown.Contains("THOR"));
                Assert.Equal(why == "failed", game.Log.Exists(l => l.Contains("Switching to Thor failed")));
            }
            finally { harmony.UnpatchAll("tests.gods"); }
        }

        /// <summary>
        /// The bool return type only lets Harmony accept this as a prefix; the method throws before
        /// returning anything.
        /// </summary>
        private static bool Throw() => throw new InvalidOperationException("ND broke");

        [Fact]
        public void NdsGodChosenMessageNamesTheGodAndThePanelKeyUntilTheModIsOff()
        {
            using var game = new Session();
            // The message names the current panel key: K by default, then J after the setting
            // changes. With the mod disabled, ND's own text comes back.
            Assert.StartsWith("You now follow Thor. Press [K] to open the Demigod panel.", game.Run("god Thor"));
            game.Run("set 01_-_General/Panel_Key J");
            Assert.StartsWith("You now follow Freyja. Press [J] to open", game.Run("god Freyja"));
            game.Run("set 01_-_General/Enabled false");
            Assert.Equal("You are a demigod now. Your abilities answer to your hotkeys.", game.Run("god Thor"));
        }

        [Fact]
        public void TheSelectedLanguageGetsTheMessageAndItsOwnTextBack()
        {
            var nd = NorseDemigods.NorseDemigods.Localization;
            string german = "German", token = "tutorial_message";
            try
            {
                // The German text is added after the session starts and removed in finally, so
                // other tests keep ND's table unchanged.
                using var game = new Session(o => o.Language = "German");
                nd.AddTranslation(ref german, ref token, "Du bist nun ein Halbgott.");
                Assert.StartsWith("You now follow Thor.", game.Run("god Thor"));
                game.Run("set 01_-_General/Enabled false");
                // While the mod is enabled it replaces the message in English even under German.
                // Once disabled, ND's German translation is shown.
                Assert.Equal("Du bist nun ein Halbgott.", game.Run("god Freyja"));
            }
            finally { ((System.Collections.Generic.IDictionary<string, string>)nd.GetTranslations(ref german)).Remove(token); }
        }

        [Fact]
        public void TheBarAndCardsFollowAnNdHotkeyAndCost()
        {
            using var game = new Session();
            game.Run("god Thor", "key K");
            // While the panel is open, Ability_A's key changes from Z to V and Dash's cost changes
            // to 3.
            game.Run("set (Hotkeys)/Ability_A V", "set Ability_Dash/Ability_Energy_Cost 3");
            string shown = game.Run("frames 10", "show");   // the panel repaints twice a second
            Assert.DoesNotContain("\n          Z\n", shown);   // neither the bar nor the ability list keeps the old key
            Assert.Contains("\n          V\n", shown);
            Assert.Contains("\n              3\n", shown);   // the bar's cost badge
            Assert.Contains("Ability  ·  V", shown);
            Assert.Contains("3 energy  ·  8 s cooldown", shown);
        }

        // With ND's hooks gone, the 10-a-second check still rebuilds the bar for a god gained or switched.
        [Fact]
        public void WithoutTheHooksTheTenASecondCheckFollowsTheGod()
        {
            using var game = new Session();
            var harmony = new Harmony("tests.gods");
            // Only the mod's own patch is removed from each ND method: AbilitiesGiven from
            // GiveDemigodDefaultAbilities and Revoked from RevokeDemigod.
            foreach (string hooked in new[] { "GiveDemigodDefaultAbilities", "RevokeDemigod" })
                harmony.Unpatch(AccessTools.Method(typeof(NorseDemigods.Demigod), hooked),
                    AccessTools.Method(typeof(Nd.NdEvents), hooked == "RevokeDemigod" ? "Revoked" : "AbilitiesGiven"));
            game.Run("god Thor", "frames 5");
            // Thor's Block+Z combo on the bar shows that the periodic check built the bar without
            // the hooks.
            Assert.Contains("Block+Z", game.Run("show"));
            game.Run("god Freyja", "frames 5");
            Assert.Contains("Block+MMB", game.Run("show"));   // Freyja's Stagger
        }
    }
}
