/*
 * Drives a full Session through text commands such as god, key, click, hover, set, xp and frames,
 * then reads the panel back through the show command. Each test thus acts out a player's steps and
 * checks the printed panel. Show is the shared reader: it runs the given lines, then show, and
 * rejects leftover token prefixes, bracketed item, piece, enemy or se keys, unfilled {n} slots and
 * lines ending in a dangling middle dot. Pulsing instead searches live TextMeshPro objects, since
 * the printed text does not reveal a pulse. Each test disposes its Session at the end.
 */
using System.Linq;
using System.Text.RegularExpressions;
using DemigodPanel.Nd;
using DemigodPanel.Ui;
using TMPro;
using Xunit;

namespace DemigodPanel.Tests
{
    // The Demigod panel, opened and read as a player does.
    public class PanelJobTests
    {
        // What `show` prints, which must hold no raw token, unfilled slot or label left hanging.
        private static string Show(Session game, params string[] lines)
        {
            game.Run(lines);
            string shown = game.Run("show");
            // Multiline mode lets the trailing-dot check apply at the end of every line, not only
            // the last.
            Assert.DoesNotMatch(@"(?m)\$dgp_|\[dgp_|\[(item|piece|enemy|se)_[a-z_]+\]|\{\d\}|·\s*$", shown);
            return shown;
        }

        /// <summary>
        /// FindObjectsOfTypeAll also returns inactive objects, so only those active in the
        /// hierarchy count. A match needs the number in white bold markup.
        /// </summary>
        private static bool Pulsing(string number) => UnityEngine.Resources.FindObjectsOfTypeAll<TextMeshProUGUI>()
            .Any(t => t.gameObject.activeInHierarchy && t.text.Contains("<color=#FFFFFF><b>" + number + "</b>"));

        [Fact]
        public void ThePanelKeyOpensTheRightTabAndEveryWayOutClosesIt()
        {
            using var game = new Session();
            // Without a god, the panel opens on the Pantheon's prompt, and the same key closes it
            // again.
            string none = Show(game, "key K");
            Assert.Contains("DemigodPanel: shown", none);
            Assert.Contains("No god yet", none);
            Assert.Contains("Pick a god to read about them.", none);   // Pantheon, without a god
            Assert.Contains("DemigodPanel: hidden", Show(game, "key K"));

            game.Run("god Thor");
            string open = Show(game, "key K");
            // With no trophy owned, the cap line reads 10, with Eikthyr's trophy naming the next
            // step to 20.
            foreach (string part in new[] { "DEMIGOD", "THOR", "the Thunderer · level 0", "[GodIcon: DemigodPanel.Assets.GodIcons.thor.png]",
                "Change god", "Abilities", "Perks", "Pantheon", "Lightning Strike", "Level 0", "0 / 1 XP", "Level cap 10; Eikthyr trophy raises it to 20." })
                Assert.Contains(part, open);
            // Both the X button and Escape hide the panel.
            Assert.Contains("DemigodPanel: hidden", Show(game, "click X"));
            Assert.Contains("DemigodPanel: hidden", Show(game, "key K", "key Escape"));

            // Esc takes the confirm box down first, the panel with the second press.
            string asked = Show(game, "key K", "click Pantheon", "click the Blood Sage", "click Follow Kvasir");
            Assert.Contains("Leave Thor for Kvasir?", asked);
            string back = Show(game, "key Escape");
            Assert.Contains("DemigodPanel: shown", back);
            Assert.DoesNotContain("Leave Thor for Kvasir?", back);
            Assert.Contains("DemigodPanel: hidden", Show(game, "key Escape"));
            // Dying also hides an open panel.
            Assert.Contains("DemigodPanel: hidden", Show(game, "key K", "die"));

            // The open panel holds the game's input: a hotkey casts only once it is closed.
            game.Run("spawn", "god Thor", "key K", "key Z", "frames 2");
            Assert.Contains("Energy 10/10", Show(game));
            // The K closes the panel, so Z now casts and energy drops from 10 to 9.
            Assert.Contains("Energy 9/10", Show(game, "key K", "key Z", "frames 2"));
        }

        [Theory]
        [InlineData("chat")]
        [InlineData("inventory")]
        public void ThePanelKeyDoesNothingWhileSomethingElseHasTheKeys(string taker)
        {
            using var game = new Session();
            // Each taker command opens chat or the inventory and, run again, closes it. While it
            // is open, K leaves the panel hidden.
            game.Run("god Thor", taker);
            Assert.Contains("DemigodPanel: hidden", Show(game, "key K"));
            Assert.Contains("DemigodPanel: shown", Show(game, taker, "key K"));
            // With chat open over the shown panel, K is ignored and Escape goes to chat, so the
            // panel stays shown.
            if (taker == "chat") Assert.Contains("DemigodPanel: shown", Show(game, "chat", "key K", "key Escape"));
        }

        [Fact]
        public void AbilityTilesAndTraitRowsFillTheDetailsCard()
        {
            using var game = new Session();
            // Z casts the ability first, so the card shows it active and cooling down.
            string card = Show(game, "god Fenrir", "key Z", "key K", "hover Enraged");
            foreach (string part in new[] { "[Icon: IconAbilityWolf]", "Block+Z", "◆  Frost Body", "Ability  ·  Z", "How to use",
                "2 energy  ·  60 s cooldown  ·  lasts 20 s", "Active now.", "Cooling down: 60 s left.", "Description",
                "Now, at level 0", "Infusion", "Not infused yet.", "How to infuse", "What the pack hunts with" })
                Assert.Contains(part, card);

            // Clicking a trait row pins it, so the card still shows the trait after unhover and 20
            // frames.
            game.Run("click Frost Body", "unhover", "frames 20");
            string trait = Show(game);
            Assert.Contains("Frost Body\n      Trait", trait);   // pinned, after the pointer left
            Assert.Contains("Now, at level 0", trait);
        }

        [Fact]
        public void PerksSumsUpSixTopicsAndEachFillsTheCard()
        {
            using var game = new Session();
            string perks = Show(game, "god Thor", "key K", "click Perks");
            foreach (string line in new[] { "Energy 10/10 · +1 every 5 s", "Heavy pieces worn: 0", "Resists none · weak to none",
                "3 traits", "Infusions: 0 · god infusion not yet", "4 ways to earn XP", "10 of 10 energy" })
                Assert.Contains(line, perks);

            string traits = Show(game, "click Traits");
            Assert.Contains("Traits work all the time while you follow this god.", traits);
            Assert.Contains("Damage Reflected Per Level: 0.2", traits);   // Static Body, as it stands
            Assert.DoesNotContain("No traits.", traits);
            // Hovering the Growth topic fills the card with the trophy ladder.
            Assert.Contains("Each boss trophy raises the cap:", Show(game, "hover Growth"));
        }

        [Fact]
        public void PantheonListsTheGodsWithTheirTagsAndTheSelectedGodsCard()
        {
            using var game = new Session();
            // Disabling Kvasir through the setting marks the Blood Sage as sealed in the list.
            string list = Show(game, "god Thor", "set Switching/Disabled_Demigods Kvasir", "key K", "click Change god", "click the Thunderer");
            Assert.Contains("The basics\n            How demigods work", list);
            Assert.Contains("the Thunderer\n            your god", list);
            Assert.Contains("the Blood Sage\n            sealed", list);
            foreach (string head in new[] { "Playstyle", "Element", "Loadout", "Weapons", "Armor", "Strengths", "Weaknesses",
                "Growth", "Powers", "Traits", "How to infuse", "Tank · bruiser", "Heavy armor", "[Icon: IconAbilityLightningStorm]", "Your god" })
                Assert.Contains(head, list);

            string sealedGod = Show(game, "click the Blood Sage");
            Assert.Contains("Blood: Physical", sealedGod);
            Assert.Contains("\n          Sealed", sealedGod);
            // A power without panel text of its own falls back to the mod's description, labelled
            // as such.
            string disc = Show(game, "hover AbilityWarp");
            Assert.Contains("Warp\n        Ability  ·  Z", disc);
            Assert.Contains("1 energy  ·  10 s cooldown", disc);
            Assert.Contains("No description of our own yet; this is the mod's own text.", disc);
        }

        [Fact]
        public void BasicsFillsItsTopicsAndMarksTheCapLadder()
        {
            using var game = new Session();
            string basics = Show(game, "god Freyja", "key K", "click Perks", "click The basics");
            foreach (string head in new[] { "Falling and landing", "Heavy armor", "The level cap", "Energy", "Changing god", "Weapon bursts", "Bare hands" })
                Assert.Contains("\n              " + head + "\n", basics);
            // Without a trophy, the ladder marks the base 10 as now and Eikthyr's 20 as next.
            // After the trophy and 12 frames, both marks move up a rung.
            Assert.Contains("no trophy: 10  now\n              Eikthyr trophy: 20  next", basics);
            Assert.Contains("Your maximum grows with your level: 10+ now.", basics);
            Assert.Contains("Eikthyr trophy: 20  now\n              The Elder trophy: 35  next", Show(game, "trophy TrophyEikthyr", "frames 12"));
        }

        [Fact]
        public void ScalingFiguresExplainThemselvesAndPulseAfterALevelUp()
        {
            using var game = new Session();
            string tip = Show(game, "god Thor", "key K", "click Pantheon", "click the Thunderer", "hover 15+");
            // The figure starts at 15 at level 0 and rises 0.5 a level: 15.5 next, 15 + 50 = 65 at
            // level 100.
            Assert.Contains("15 now, at level 0\n    15.5 at the next level\n    65 at level 100", tip);
            Assert.DoesNotContain("at the next level", Show(game, "unhover"));

            // One XP reaches level 1. The figure turns to 15.5 and pulses within 12 frames, then
            // stops after 12 more.
            game.Run("xp 1");
            bool pulsed = false;
            for (int i = 0; i < 12 && !pulsed; i++) { game.Run("frames 1"); pulsed = Pulsing("15.5"); }
            Assert.True(pulsed);
            game.Run("frames 12");
            Assert.False(Pulsing("15.5"));
            Assert.Contains("Lightning Strike hits for 15.5+", Show(game));
        }

        [Fact]
        public void AHeldFigureNamesTheCapAndTheBoostsThatAdd()
        {
            using var game = new Session();
            game.Run("god Thor");
            // Eleven grants of 5000 XP leave Thor held at level 10, the cap without a trophy.
            for (int i = 0; i < 11; i++) game.Run("xp 5000");
            string tip = Show(game, "give InfusedLiquidFrost", "eat InfusedLiquidFrost", "key K", "click Pantheon", "click the Thunderer", "hover 22+");
            // At level 10 the figure is 20, and the +10% Frost boost makes it 22. The next level's
            // 20.5 becomes 22.55, shown as 22.6.
            Assert.Contains("22 now, at level 10\n    22.6 at the next level", tip);
            Assert.Contains("Held at level 10 until Eikthyr trophy.\n    Boosted by Infused Liquid Frost +10%.", tip);
        }

        /// <summary>
        /// Each row equips a weapon and one heavy armor piece, then checks the Gear topic's
        /// verdicts against that god.
        /// </summary>
        [Theory]
        [InlineData("Kvasir", "SwordIron", "ArmorIronChest", new[] { "- Iron sword", "Kvasir gives this weapon nothing.", "Kvasir favours bows or knives.",
            "Chest: Iron scale mail  heavy", "Heavy armor worn: some blessings are lost.", "Take off: Iron scale mail",
            "Best  Knives deal +15% damage (Piercing Instincts).", "No bonus: swords, axes, clubs, polearms, spears, staffs, pickaxes and shields." })]
        [InlineData("Thor", "Club", "HelmetIron", new[] { "- Club", "Thor favours this weapon.", "Helmet: Iron helmet  heavy",
            "Wear 1 more heavy piece.", "Best  One-handed clubs are Thor's own weapon.", "No bonus: shields." })]
        public void GearNotesJudgeTheWeaponAndArmorAgainstTheGod(string god, string weapon, string armor, string[] lines)
        {
            using var game = new Session();
            string gear = Show(game, "god " + god, "give " + weapon, "equip " + weapon, "give " + armor, "equip " + armor,
                "key K", "click Perks", "click Gear");
            foreach (string line in lines) Assert.Contains(line, gear);
            Assert.Contains("Heavy pieces worn: 1", gear);
        }

        [Fact]
        public void FiguresShowThePortraitAndTheEmblemWhereThereIsNoArt()
        {
            using var game = new Session();
            string figure = Show(game, "god Njord", "key K");
            Assert.Contains("[Portrait: DemigodPanel.Assets.Portraits.njord.dxt1]\n      Njord\n      Lord of the Sea\n      Water and lightning", figure);
            // Njord has portrait art, while an unknown god gets the very fallback object the
            // ability view uses.
            Assert.Same(AbilityView.Fallback(), FigureView.Portrait("Nobody"));
        }

        [Fact]
        public void InfusionHintsFollowTheSpoilerSetting()
        {
            using var game = new Session();
            // With spoilers off the hints are riddles. Turning the setting on lists recipes, and
            // turning it off brings the riddles back.
            string riddles = Show(game, "god Thor", "key K", "click Perks", "click Infusions");
            foreach (string clue in new[] { "A hammer's weight in iron", "a cold gland and a clear crystal", "steeped in eitr" })
                Assert.Contains(clue, riddles);
            string spoiled = Show(game, "set 01_-_General/Infusion_Spoilers true", "frames 12");
            Assert.Contains("Infused Hammer\n          - 10 × Iron\n          - 1 × Hard antler\n          Made at the Cauldron.\n          Eat it to infuse your powers.", spoiled);
            Assert.Contains("- 5 × Freeze gland", spoiled);
            // The Blood Sage's infusion needs a kill rather than a dish.
            Assert.Contains("Slay Troll to infuse your powers.", Show(game, "click Pantheon", "click the Blood Sage"));
            Assert.Contains("Spill the blood of the one the settings name", Show(game, "set 01_-_General/Infusion_Spoilers false", "frames 12"));
        }

        [Fact]
        public void PanelScaleScalesThePanelWithinTheScreen()
        {
            using var game = new Session();
            // At the default scale the status line names no scale.
            Assert.Contains("DemigodPanel: shown\n", Show(game, "key K"));
            // A requested 1.5 is held to 1.28 by the screen, and a 1280×720 screen lowers it to
            // 0.85.
            Assert.Contains("DemigodPanel: shown, scale 1.28", Show(game, "set 01_-_General/Panel_Scale 1.5"));   // held by the screen
            Assert.Contains("DemigodPanel: shown, scale 0.85", Show(game, "screen 1280 720"));
            // A setting of 0.2 is raised to 0.5, and the small screen still shrinks the shown
            // scale to 0.33.
            Assert.Contains("01 - General/Panel Scale = 0.5", game.Run("set 01_-_General/Panel_Scale 0.2"));
            Assert.Contains("DemigodPanel: shown, scale 0.33", Show(game));
        }
    }
}
