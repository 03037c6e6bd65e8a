/*
 * Checks the god's block that the mod appends to item tooltips and, when switched on, to the
 * crafting window. Holding starts a session, picks a god if given one, and hands over every Kit
 * item. Raw calls the game's GetTooltip directly, so colour tags stay visible. Tip takes the plain
 * output of the tooltip command and keeps only what follows the first blank line. Tests switch
 * gods and settings partway through one session to show that each change applies at once.
 */
using System;
using System.Linq;
using DemigodPanel.Logic;
using DemigodPanel.Ui;
using Xunit;

namespace DemigodPanel.Tests
{
    // Your god's section in item tooltips and the crafting window (ItemGodTip's hook on GetTooltip).
    public class TooltipJobTests
    {
        /// <summary>
        /// Mixes weapons, armor, a cape, staffs and food, so each god meets both items its rules
        /// cover and items they leave alone.
        /// </summary>
        private static readonly string[] Kit =
        {
            "SledgeIron", "KnifeFlint", "Torch", "ShieldWood", "ArmorIronChest", "HelmetLeather", "ArmorFenringChest",
            "CapeFeather", "StaffIceShards", "StaffFireball", "Raspberry",
        };

        /// <summary>
        /// The caller owns and disposes the session; a null god leaves the player without one.
        /// </summary>
        private static Session Holding(string god)
        {
            var game = new Session();
            if (god != null) game.Run("god " + god);
            // All give commands run in one call.
            game.Run(Kit.Select(i => "give " + i).ToArray());
            return game;
        }

        // The game's own tooltip, tags and all, as the inventory or the crafting window asks for it.
        private static string Raw(string prefab, bool crafting = false, bool appending = false)
            => ItemDrop.ItemData.GetTooltip(Player.m_localPlayer.GetInventory().GetAllItems().First(i => i.m_dropPrefab.name == prefab),
                1, crafting, 0f, -1, appending);

        // What a command's tooltip shows below the game's own rows: the block, or nothing.
        private static string Block(string tip)
        {
            // "Weight: 1.0\nDamage: 35\n\nThor..." gives "Thor...". A tooltip with no blank line
            // gives an empty string.
            int gap = tip.IndexOf("\n\n", StringComparison.Ordinal);
            return gap < 0 ? string.Empty : tip.Substring(gap + 2);
        }

        private static string Tip(Session game, string prefab) => Block(game.Run("tooltip " + prefab));

        [Fact]
        public void TheTooltipAndTheCraftingWindowCarryTheGodsBlock()
        {
            using var game = Holding("Thor");
            Assert.StartsWith("Weight: 1.0\nDamage: 35\n\nThor · favoured weapon\nThor's own weapon   two-handed club\n",
                game.Run("tooltip SledgeIron"));
            // By default the crafting window shows only the game's rows.
            Assert.Equal("Weight: 1.0\nDamage: 35\n", game.Run("craft SledgeIron"));
            Assert.StartsWith("Thor · favoured weapon\n", Block(game.Run("set 01_-_General/Show_In_Crafting_Window true", "craft SledgeIron")));
            // With spoilers on, the Hel block below names Celestial Body right under its header.
            game.Run("set 01_-_General/Infusion_Spoilers true");
            Assert.StartsWith("Thor · heavy armor\n", Tip(game, "ArmorIronChest"));
            game.Run("god Hel");
            Assert.StartsWith("Hel · heavy armor\nCelestial Body", Tip(game, "ArmorIronChest"));
            game.Run("set 01_-_General/Enabled false");
            // With the mod off, no block is added.
            Assert.Equal(string.Empty, Tip(game, "ArmorIronChest"));
            Assert.Empty(game.Warnings);
        }

        [Fact]
        public void WeaponsShowWhatTheGodGivesUnderItsColour()
        {
            using var game = Holding("Thor");
            // The god's name is coloured with its element's hex, lightning for Thor.
            Assert.Contains("\n\n<color=#" + ElementColours.HexOf("lightning") + ">Thor</color>", Raw("SledgeIron"));
            // A wrong weapon has no header; a favoured torch gets its rules without the best-weapon header.
            Assert.Equal("Thor\n+15% movement   while Lightning Aura is up", Tip(game, "KnifeFlint"));
            Assert.StartsWith("Thor\nThor's own weapon   one-handed club\n", Tip(game, "Torch"));
            // An item the god has no rule for gets no block at all.
            Assert.Equal(string.Empty, Tip(game, "ShieldWood"));
            game.Run("god Fenrir");
            Assert.Equal("Fenrir\n+10 Frost damage   frost staff", Tip(game, "StaffIceShards"));
            Assert.Equal(string.Empty, Tip(game, "StaffFireball"));
        }

        [Fact]
        public void ArmorSetsAndMovementShowTheGodsRulesAndCosts()
        {
            using var game = Holding("Thor");
            Assert.Equal("Thor · heavy armor\nCounts toward Thor's two heavy pieces\nIts slowdown is ignored   Titan Legs set your pace: +5%",
                Tip(game, "ArmorIronChest"));
            // Cost lines use GearText.CostHex.
            Assert.Contains("\n<color=#" + GearText.CostHex + ">Its speed bonus is lost", Raw("CapeFeather"));
            Assert.Equal("Thor\nIts speed bonus is lost   your god's pace is fixed", Tip(game, "CapeFeather"));
            Assert.Equal(string.Empty, Tip(game, "HelmetLeather"));
            Assert.Equal(string.Empty, Tip(game, "Raspberry"));
            game.Run("god Hel");
            Assert.Contains("\n<color=#" + GearText.CostHex + ">Celestial Body's healing lost", Raw("ArmorIronChest"));
            Assert.EndsWith("\nArmor never slows Hel", Tip(game, "ArmorIronChest"));
            // Hel has no rule for the cape, so the cape gets no block.
            Assert.Equal(string.Empty, Tip(game, "CapeFeather"));
            game.Run("god Fenrir");
            Assert.Equal("Fenrir\nPart of the Fenris set   a full set suits Fenrir", Tip(game, "ArmorFenringChest"));
        }

        [Fact]
        public void NoBlockWithoutAGodOnTheAppendingPassOrWithItsWindowOff()
        {
            // Without a god, no block appears.
            using (var game = Holding(null)) Assert.Equal(string.Empty, Tip(game, "SledgeIron"));
            using (var game = Holding("Thor"))
            {
                // The appending call adds no god text.
                Assert.DoesNotContain("Thor", Raw("SledgeIron", appending: true));
                // The two windows are switched separately: the tooltip is off and the crafting
                // window is on.
                game.Run("set 01_-_General/Show_In_Item_Tooltips false", "set 01_-_General/Show_In_Crafting_Window true");
                Assert.Equal(string.Empty, Tip(game, "SledgeIron"));
                Assert.StartsWith("Thor · favoured weapon\n", Block(game.Run("craft SledgeIron")));
            }
        }
    }
}
