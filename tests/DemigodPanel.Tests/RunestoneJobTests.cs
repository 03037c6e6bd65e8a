/*
 * Drives a scripted game Session through text commands to check the runestone side of the mod.
 * Runestone Required decides whether a respawn hands out a DemigodRunestone and whether its recipe
 * exists, and a change applies at once. The setting only counts while the mod is enabled. Using
 * the stone opens the panel instead of ND's picker, even when another patch opens that picker
 * anyway. Hugin's tip names the panel key only while the mod is on. Each test opens its own
 * Session in a using block, so nothing carries over between tests.
 */
using HarmonyLib;
using Xunit;

namespace DemigodPanel.Tests
{
    // Runestone Required, the runestone opening the panel and the Hugin tip.
    public class RunestoneJobTests
    {
        /// <summary>
        /// Ends in a space so that appending "true" or "false" gives a complete set command.
        /// </summary>
        private const string Required = "set 02_-_Runestone/Runestone_Required ";
        /// <summary>
        /// The reply craft gives when the recipe is gone; when the recipe exists, craft answers
        /// with the item's tooltip, which starts "Weight:".
        /// </summary>
        private const string NoRecipe = "the crafting window has no recipe for DemigodRunestone";

        [Fact]
        public void RunestoneRequiredGivesTheStoneAndItsRecipeAndAChangeAppliesAtOnce()
        {
            using var game = new Session();
            // A fresh session has the setting on, so the player starts holding one stone.
            Assert.Equal("inventory open\nDemigodRunestone 1", game.Run("inventory"));
            Assert.StartsWith("Weight:", game.Run("inventory", "craft DemigodRunestone"));
            // The recipe disappears in the same Run as the setting change, with no respawn in
            // between.
            Assert.Equal(NoRecipe, game.Run(Required + "false", "craft DemigodRunestone"));
            // Dies, respawns and plays two frames before reading the inventory; with the setting
            // off, no stone is handed out.
            Assert.Equal("inventory open", game.Run("die", "spawn", "frames 2", "inventory"));
            Assert.StartsWith("Weight:", game.Run("inventory", Required + "true", "craft DemigodRunestone"));
            Assert.Equal("inventory open\nDemigodRunestone 1", game.Run("die", "spawn", "frames 2", "inventory"));
        }

        // Off only holds while the panel can stand in for ND's picker: with the mod off, ND's rules stand.
        [Fact]
        public void WithTheModOffTheRunestoneStaysRequired()
        {
            using var game = new Session();
            // Both settings change while the mod is off, so Required false is stored but must not
            // take effect yet.
            game.Run("set 01_-_General/Enabled false", Required + "false");
            Assert.StartsWith("Weight:", game.Run("craft DemigodRunestone"));
            Assert.Equal("inventory open\nDemigodRunestone 1", game.Run("die", "spawn", "frames 2", "inventory"));
            // Re-enabling the mod lets the stored false apply at once, and the recipe goes.
            Assert.Equal(NoRecipe, game.Run("inventory", "set 01_-_General/Enabled true", "craft DemigodRunestone"));
        }

        [Fact]
        public void UsingTheRunestoneOpensThePanelOnPantheonAndNotNdsMenu()
        {
            using var game = new Session();
            string shown = game.Run("use DemigodRunestone", "show");
            Assert.Contains("DemigodPanel: shown", shown);
            Assert.Contains("Pick a god to read about them.", shown);
            // No control labelled Choose exists, so ND's picker never appeared.
            Assert.Equal("nothing shows 'Choose'", game.Run("click Choose"));
        }

        // ND's menu opening during the use all the same (here from a postfix ahead of the panel's) is closed again.
        [Fact]
        public void NdsMenuOpenedAnywayIsClosed()
        {
            using var game = new Session();
            // The same id is passed to UnpatchAll, so only this test's patch is removed; the
            // finally keeps it from reaching later tests.
            var harmony = new Harmony("tests.runestone");
            try
            {
                // Harmony runs postfixes of higher priority first, so Priority.First opens ND's
                // menu before the panel's own postfix on UseItem runs.
                harmony.Patch(AccessTools.Method(typeof(Humanoid), nameof(Humanoid.UseItem)),
                    postfix: new HarmonyMethod(typeof(RunestoneJobTests), nameof(OpenNdsMenu)) { priority = Priority.First });
                Assert.Contains("DemigodPanel: shown", game.Run("use DemigodRunestone", "show"));
                Assert.Equal("nothing shows 'Choose'", game.Run("click Choose"));
            }
            finally { harmony.UnpatchAll("tests.runestone"); }
        }

        /// <summary>
        /// Harmony calls this parameterless static postfix after every UseItem; it opens ND's
        /// runestone menu for the local player.
        /// </summary>
        private static void OpenNdsMenu() => NorseDemigods.CustomUI.RunestoneMenuOpen(Player.m_localPlayer);

        [Fact]
        public void WithTheModOffTheRunestoneOpensNdsMenu()
        {
            using var game = new Session();
            game.Run("set 01_-_General/Enabled false", "use DemigodRunestone");
            Assert.Contains("DemigodPanel: hidden", game.Run("show"));
            // With the mod off the Choose button exists, and clicking it gives ND's own reply.
            Assert.StartsWith("You are a demigod now.", game.Run("click Choose"));   // ND's picker chose
        }

        [Fact]
        public void TheRavenNamesThePanelKeyAndNdsTipComesBackWhenTheModIsOff()
        {
            using var game = new Session();
            // Picking a god brings up Hugin's tip, which names the default panel key K.
            Assert.Contains("Hugin: Press [K] to open the Demigod panel", game.Run("god Thor"));
            game.Run("set 01_-_General/Enabled false");
            // Asks the game to show the NorseDemigods tip again; the next frame returns the text
            // that is displayed.
            Tutorial.instance.ShowText("NorseDemigods", true);
            Assert.Equal("Hugin: A god walks with you now. Each power answers to a hotkey set in Norse Demigods' settings.",
                game.Run("frames 1"));
            // A new Panel_Key is written into the tip the next time it shows.
            game.Run("set 01_-_General/Enabled true", "set 01_-_General/Panel_Key J");
            Tutorial.instance.ShowText("NorseDemigods", true);
            Assert.StartsWith("Hugin: Press [J] to open", game.Run("frames 1"));
        }
    }
}
