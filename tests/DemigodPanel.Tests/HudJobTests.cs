/*
 * Drives a scripted game Session with text commands (god, key, frames, set, drag, hover and
 * others) and checks the HUD through the text that `show` prints, plus the saved config files and
 * a few live Unity objects. Every test builds its own Session in a using block, so each one starts
 * from a fresh game and config. The private helpers cut one slot or one stretch out of the `show`
 * text, so an assertion looks only at that part. Several tests end by asserting that the Session
 * logged no warnings.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DemigodPanel.Tests
{
    // The HUD. The ability bar, key labels, status and god icons, the meters, companion bars, Norse
    // Demigods' own meters, hiding, dragging, hover cards and the master switch, as `show` prints them.
    public class HudJobTests
    {
        /// <summary>
        /// Block+Z as raw input: hold the block button (Mouse1), tap Z, then let go. The tests
        /// splice these three commands into longer runs to cast a god's Block+Z ability.
        /// </summary>
        private static readonly string[] BlockZ = { "hold Mouse1", "key Z", "release Mouse1" };

        /// <summary>The lines of a `show` from the first line containing `from` up to the next line containing `to`.</summary>
        private static string Between(string shown, string from, string to) => Lines(shown, l => l.Contains(from), l => l.Contains(to));

        /// <summary>A bar slot in a `show`: from its icon to its key label.</summary>
        private static string Slot(string shown, string icon, string key) =>
            Lines(shown, l => l.Trim() == "[Icon: " + icon + "]", l => l.Trim() == key);

        private static string Lines(string shown, Predicate<string> first, Predicate<string> last)
        {
            string[] lines = shown.Split('\n');
            int start = Array.FindIndex(lines, first);
            int end = Array.FindIndex(lines, Math.Max(start, 0), last);
            return start < 0 || end < 0 ? string.Empty : string.Join("\n", lines.Skip(start).Take(end - start + 1));
        }

        /// <summary>
        /// Reads the whole config file from disk on each call, so each check sees what has been
        /// written by then.
        /// </summary>
        private static string Cfg(string file) => File.ReadAllText(file);

        // ---- the ability bar ----

        [Fact]
        public void TheBarShowsEachAbilityAndACastsCooldownGlowAndShortfall()
        {
            using var game = new Session();
            string shown = game.Run("god Thor", "show");
            Assert.Contains("DemigodAbilityBar: shown", shown);
            // The slice runs from the dash icon line to the line reading just Z, so a cooldown or
            // shortfall line on another slot can't satisfy these checks; the dash's badge reads 1.
            string dash = Slot(shown, "IconAbilityDashBlue", "Z");
            Assert.Contains("[CostBadge: DemigodSlot_socket_badge]", dash);
            Assert.Contains("  1\n", dash);
            Assert.DoesNotContain("Cooldown", dash);
            // The small slots: the block attack on the game's secondary attack, and Teleport.
            Assert.Contains("[Icon: IconAbilityTeleport]", Between(shown, "MMB", "P"));

            // Pressing X casts the aura. Two frames later its slot carries a cooldown disc still
            // above 90% (the 9\d% in the pattern) together with the active glow.
            shown = game.Run("key X", "frames 2", "show");
            string aura = Slot(shown, "Lightning", "X");
            Assert.Matches(@"\[Cooldown: DemigodSlot_socket_disc #000000 9\d%\]\n.*\n.*\[Active: DemigodSlot_socket_glow\]\n\s+10\n", aura);
            // After this one cast, the Block+Z slot must still show no shortfall.
            Assert.DoesNotContain("NotEnough", Slot(shown, "IconAbilityLightningStorm", "Block+Z"));

            // Two casts of 4 leave too little energy for the slots that cost 4.
            shown = game.Run(BlockZ.Concat(new[] { "hold Mouse1", "key X", "release Mouse1", "show" }).ToArray());
            // 10 - 4 - 4 = 2, which is below Restoration's cost of 4 but still covers the dash,
            // whose badge shows 1.
            Assert.Contains("Energy 2/10", shown);
            Assert.Contains("[NotEnough: DemigodSlot_socket_disc #14296B]", Slot(shown, "IconAbilityRestorationBlue", "Block+X"));
            Assert.DoesNotContain("NotEnough", Slot(shown, "IconAbilityDashBlue", "Z"));
            Assert.Empty(game.Warnings);
        }

        [Fact]
        public void BarSettingsScaleItDropTheSmallSlotsAndHideIt()
        {
            using var game = new Session();
            game.Run("god Thor");
            // Out of range: held at the largest size.
            Assert.Equal("03 - Ability Bar/Scale = 2", game.Run("set 03_-_Ability_Bar/Scale 5"));
            // Dropping the special attacks removes Teleport and the MMB slot, while the Block+X
            // slot remains.
            string shown = game.Run("set 03_-_Ability_Bar/Show_Special_Attacks false", "show");
            Assert.Contains("DemigodAbilityBar: shown, scale 2", shown);
            Assert.Contains("Block+X", shown);
            Assert.DoesNotContain("IconAbilityTeleport", shown);
            Assert.DoesNotContain("MMB", shown);
            // Teleport switched off in Norse Demigods is no god's slot.
            shown = game.Run("set 03_-_Ability_Bar/Show_Special_Attacks true", "set Ability_Teleport/Enable_Teleport false", "god Fenrir", "show");
            Assert.Contains("MMB", shown);
            Assert.DoesNotContain("IconAbilityTeleport", shown);
            Assert.Contains("DemigodAbilityBar: hidden", game.Run("set 03_-_Ability_Bar/Show_Ability_Bar false", "show"));
        }

        // ---- key labels ----

        [Fact]
        public void KeyLabelsFollowTheHotkeysAndATranslationRenamesAKey()
        {
            // The Session starts with a Pirate translation whose dgp_keyname_Mouse2 entry renames
            // that button, so Fenrir's slot on it reads Wheel, both alone and inside the Block+
            // chord.
            using var game = new Session(o => o.Language = "Pirate", Session.Translations(("Pirate.json", "{ \"dgp_keyname_Mouse2\": \"Wheel\" }")));
            string shown = game.Run("god Fenrir", "show");
            Assert.Contains("\n          Wheel\n", shown);
            Assert.Contains("Block+Wheel", shown);
            Assert.Contains("Block+Z", shown);
            // Binding Ability_A to F with LeftShift puts the modifier first, as LShift+F. Binding
            // Ability_C to C moves the wolf slot's label to C.
            shown = game.Run("set (Hotkeys)/Ability_A F + LeftShift", "set (Hotkeys)/Ability_C C", "show");
            Assert.Contains("\n          LShift+F\n", shown);
            Assert.NotEmpty(Slot(shown, "IconAbilityWolf", "C"));
            // The wolf now answers to C.
            Assert.Contains("Ulv 100%", game.Run("key C", "frames 3", "show"));
        }

        // ---- status icons ----

        [Fact]
        public void ACooldownCarriesThePanelsIconAndLeavesTheStatusListWhileTheBarShowsIt()
        {
            using var game = new Session();
            // While the bar is up, the aura's cooldown appears only on its slot and not in the
            // status list.
            string shown = game.Run("god Thor", "key X", "frames 2", "show");
            Assert.DoesNotContain("Lightning Aura", shown);
            // Hiding the bar moves the cooldown into the status list, with the panel's Lightning
            // icon and the seconds left.
            shown = game.Run("set 03_-_Ability_Bar/Show_Ability_Bar false", "show");
            Assert.Contains("[Icon: Lightning]\n        Lightning Aura 10s", shown);
            // Showing the bar again takes the cooldown back out of the list.
            Assert.DoesNotContain("Lightning Aura", game.Run("set 03_-_Ability_Bar/Show_Ability_Bar true", "frames 2", "show"));
            // Off, a new cooldown keeps Norse Demigods' own icon (the aura's first press ends its drain).
            shown = game.Run("key X", "set 01_-_General/Enabled false", "frames 220", "key X", "frames 2", "show");
            Assert.Contains("[Icon: IconValkyrie]\n        Lightning Aura 10s", shown);
        }

        // ---- god icons ----

        [Fact]
        public void TheGodsEffectAndSkillWearTheGodsIconUntilTheModIsOff()
        {
            using var game = new Session();
            // Reads the texture name of the Demigod skill's icon from the game's Player object, so
            // the icon swap is checked on the skill itself and not only on the HUD.
            Func<string> skillIcon = () => Player.m_localPlayer.m_skills.GetSkill(NorseDemigods.NorseDemigods.Instance.SkillDemigod).m_info.m_icon.texture.name;
            // A dozen frames after the choice, the god's status effect shows the bundled PNG for
            // that god. Switching to Surtr swaps both icons.
            Assert.Contains("[Icon: DemigodPanel.Assets.GodIcons.thor.png]\n        Thor", game.Run("god Thor", "frames 12", "show"));
            Assert.Equal("DemigodPanel.Assets.GodIcons.thor.png", skillIcon());
            Assert.Contains("[Icon: DemigodPanel.Assets.GodIcons.surtr.png]\n        Surtr", game.Run("god Surtr", "frames 12", "show"));
            Assert.Equal("DemigodPanel.Assets.GodIcons.surtr.png", skillIcon());
            // With the mod off, both icons go back: IconValkyrie on the effect and
            // IconSkillDemigod on the skill.
            Assert.Contains("[Icon: IconValkyrie]\n        Surtr", game.Run("set 01_-_General/Enabled false", "frames 12", "show"));
            Assert.Equal("IconSkillDemigod", skillIcon());
        }

        // ---- the Energy and XP meters ----

        [Fact]
        public void TheMetersShowEnergyInTheGodsColourAndLevelProgress()
        {
            using var game = new Session();
            string shown = game.Run("god Thor", "show");
            // The energy slice runs from its frame to its label. The fill takes Thor's colour, and
            // nine marks divide a meter of ten.
            string energy = Between(shown, "[Frame:", "Energy 10/10");
            Assert.Contains("[Fill: UnityWhite #73BFFF]", energy);
            Assert.Contains("[Mark: UnityWhite #000000] x9", energy);
            Assert.Contains("[Fill: UnityWhite #F2B840]\n          Level 0 · 0%", shown);
            // Surtr's energy fill takes a different colour.
            Assert.Contains("[Fill: UnityWhite #FF8026]", game.Run("god Surtr", "show"));

            // Eleven grants of 1000 XP take the level to 10, where the skill cap stops it. The
            // label then reads capped and the fill changes colour.
            for (int i = 0; i < 11; i++) game.Run("xp 1000");
            Assert.Contains("[Fill: UnityWhite #F26B40]\n          Level 10 · capped", game.Run("frames 2", "show"));
            // With the cap off, ninety more grants reach level 100, which is shown as complete.
            game.Run("set Experience/Enable_Skill_Cap false");
            for (int i = 0; i < 90; i++) game.Run("xp 1000");
            Assert.Contains("Level 100 · complete", game.Run("frames 2", "show"));
        }

        [Fact]
        public void MeterWidthsAndBarsComeFromTheSettings()
        {
            using var game = new Session();
            game.Run("god Thor");
            // The width is read from the live DemigodMeters RectTransform: the energy bar width,
            // an 8-unit gap, then the 216-wide XP bar, so 216 + 8 + 216 = 440 by default.
            Func<float> width = () => UnityEngine.Resources.FindObjectsOfTypeAll<UnityEngine.RectTransform>().First(r => r.name == "DemigodMeters").sizeDelta.x;
            Assert.Equal(216f + 8f + 216f, width());
            // Out of range: held at the widest.
            Assert.Equal("04 - Meters/Energy Bar Width = 600", game.Run("set 04_-_Meters/Energy_Bar_Width 5000"));
            // The setting of 5000 is held at 600, so the width becomes 600 + 8 + 216 = 824.
            Assert.Equal(600f + 8f + 216f, width());
            string shown = game.Run("set 04_-_Meters/Show_Energy_Bar false", "frames 2", "show");
            Assert.DoesNotContain("Energy 10/10", shown);
            Assert.Contains("Level 0 · 0%", shown);
            // With the energy bar hidden, only the XP bar's 216 is left, and the gap goes with it.
            Assert.Equal(216f, width());
            // The meters' own Scale appears in their `show` line.
            Assert.Contains("DemigodMeters: shown, scale 1.5", game.Run("set 04_-_Meters/Scale 1.5", "show"));
        }

        // ---- companion bars ----

        [Theory]
        [InlineData("Fenrir", "Ulv 100%")]
        [InlineData("Hel", "Ghost 100%", "Minions 3/3")]
        [InlineData("Njord", "Necks 2/2 · Following")]
        [InlineData("Brokkr", "Golem 100%")]
        [InlineData("Surtr", "Surtlings 3 · 100%")]
        public void ACompanionGetsItsRowWhileItIsOut(string god, params string[] rows)
        {
            // Each case calls up one god's companion with Block+Z. A god can have more than one
            // row, so `rows` holds every row that should appear.
            using var game = new Session();
            game.Run("god " + god);
            // Hel's ghost comes with her infusion.
            if (god == "Hel") game.Run("give InfusedBones", "eat InfusedBones");
            // Before the cast the first row must be absent, which shows that the cast is what
            // brings it up.
            Assert.DoesNotContain(rows[0], game.Run("show"));
            // Three frames after the cast, the companion bars are shown with every expected row.
            string shown = game.Run(BlockZ.Concat(new[] { "frames 3", "show" }).ToArray());
            Assert.Contains("DemigodCompanions: shown", shown);
            foreach (string row in rows) Assert.Contains(row, shown);
            // Only the Fenrir case checks the switch: Show_Companion_Bars false hides the bars
            // while the wolf is still out.
            if (god == "Fenrir") Assert.Contains("DemigodCompanions: hidden", game.Run("set 05_-_Companions/Show_Companion_Bars false", "frames 3", "show"));
        }

        // ---- Norse Demigods' own meters ----

        [Fact]
        public void NorseDemigodsMetersAreParkedWhileOursShowAndBackWithTheirStyle()
        {
            using var game = new Session();
            // Fenrir's Block+Z takes energy from 10 to 6 and calls the wolf. Even so, Norse
            // Demigods' own text meters stay off screen while this mod's meter style is chosen.
            string shown = game.Run("god Fenrir", BlockZ[0], BlockZ[1], BlockZ[2], "frames 3", "show");
            Assert.DoesNotContain("Energy: 6 / 10", shown);
            Assert.DoesNotContain("Wolf: 100%", shown);
            // Switching Meter_Style to NorseDemigods brings back their energy and wolf text and
            // hides this mod's meters and companion bars.
            shown = game.Run("set 04_-_Meters/Meter_Style NorseDemigods", "frames 3", "show");
            Assert.Contains("Energy: 6 / 10", shown);
            Assert.Contains("Wolf: 100%", shown);
            Assert.Contains("DemigodMeters: hidden", shown);
            Assert.Contains("DemigodCompanions: hidden", shown);
            // Switching back parks their meters again, and the wolf returns as this mod's Ulv row.
            shown = game.Run("set 04_-_Meters/Meter_Style DemigodPanel", "frames 3", "show");
            Assert.DoesNotContain("Energy: 6 / 10", shown);
            Assert.Contains("Ulv 100%", shown);
        }

        // ---- hiding while building ----

        [Fact]
        public void ABuildToolHidesTheBarAndMetersPerTheirSettings()
        {
            using var game = new Session();
            // Equipping the Hammer hides the bar and the meters, while the companion bars stay
            // shown.
            string shown = game.Run("god Fenrir", BlockZ[0], BlockZ[1], BlockZ[2], "give Hammer", "equip Hammer", "show");
            Assert.Contains("DemigodAbilityBar: hidden\nDemigodMeters: hidden\nDemigodCompanions: shown", shown);
            // While the layout editor is open the parts stay up to be dragged.
            Assert.Contains("DemigodAbilityBar: shown\nDemigodMeters: shown", game.Run("inventory", "frames 1", "show"));
            // Closing the inventory and turning off the bar's Hide_While_Building brings back just
            // the bar. The meters keep hiding under their own setting.
            shown = game.Run("inventory", "set 03_-_Ability_Bar/Hide_While_Building false", "show");
            Assert.Contains("DemigodAbilityBar: shown\nDemigodMeters: hidden", shown);
            // After `use Hammer`, the meters are shown again.
            Assert.Contains("DemigodMeters: shown", game.Run("use Hammer", "show"));
        }

        // ---- Path of Valheiman's skill tree ----

        [Fact]
        public void TheSkillTreeHidesTheHudAndTheTogglesWhileOpen()
        {
            // With Pov set, the Session runs with Path of Valheiman, and the skill tree is open
            // after these commands.
            using var game = new Session(o => o.Pov = true);
            game.Run("god Fenrir", BlockZ[0], BlockZ[1], BlockZ[2], "key K");
            Assert.Equal("skill tree open", game.Run("tree"));
            string shown = game.Run("show");
            // While the skill tree is open, the panel and every HUD part report hidden.
            Assert.Contains("DemigodPanel: hidden\nDemigodAbilityBar: hidden\nDemigodMeters: hidden\nDemigodCompanions: hidden", shown);
            // Pressing K while the tree is open does not bring the panel up.
            Assert.Contains("DemigodPanel: hidden", game.Run("key K", "show"));
            // Once `tree` has been run again, the three HUD parts are shown, and the next K shows
            // the panel.
            Assert.Contains("DemigodAbilityBar: shown\nDemigodMeters: shown\nDemigodCompanions: shown", game.Run("tree", "show"));
            Assert.Contains("DemigodPanel: shown", game.Run("key K", "show"));
            Assert.Empty(game.Warnings);
        }

        // ---- dragging ----

        [Fact]
        public void ADraggedPartStaysOnScreenAndItsPositionIsSavedASecondLater()
        {
            using var game = new Session();
            game.Run("god Thor");
            // Outside the layout editor no drag box exists, so the drag is refused.
            Assert.StartsWith("no drag box for Bar", game.Run("drag Bar 100 50"));
            game.Run("inventory", "frames 1", "drag Bar 100 50", "frames 5");
            Session.Settle();
            // Five frames after the drag, the file still holds the default {0, 75}, so the save
            // has not happened yet.
            Assert.Contains("Position = {\"x\":0.0,\"y\":75.0}", Cfg(game.Cfg));
            game.Run("frames 20");
            Session.Settle();
            // After twenty more frames the file holds 0 + 100 and 75 + 50, which is the drag
            // offset added to the old position.
            Assert.Contains("Position = {\"x\":100.0,\"y\":125.0}", Cfg(game.Cfg));
            // Far past the corner: the bar's edge stops at the screen's (1920 x 1080, the bar 396 x 86).
            game.Run("drag Bar 5000 5000", "frames 25");
            Session.Settle();
            // Trace of the clamp: x = (1920 - 396) / 2 = 762 and y = 1080 - 86 / 2 = 1037. So x
            // counts from the screen's centre and y from its bottom, both measured to the bar's
            // centre.
            Assert.Contains("Position = {\"x\":762.0,\"y\":1037.0}", Cfg(game.Cfg));
        }

        [Fact]
        public void WithTheirStyleNorseDemigodsBoxesAreDraggedIntoTheirConfig()
        {
            using var game = new Session();
            // Norse Demigods' config file sits in the game's folder.
            string nd = Path.Combine(game.Dir, "NorseDemigods.cfg");
            // The plug-in binds Norse Demigods' position entries once a process; this game's are new ones.
            typeof(Nd.NdMeters).GetField("_bound", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            game.Run("god Thor", "set 04_-_Meters/Meter_Style NorseDemigods", "inventory", "frames 1");
            // With their meter style, this mod's Meters box cannot be dragged, but their Energy
            // box can.
            Assert.StartsWith("no drag box for Meters", game.Run("drag Meters 10 10"));
            game.Run("drag Energy 50 20", "frames 25");
            Session.Settle();
            // The dragged energy meter is saved in NorseDemigods.cfg under that mod's own key.
            Assert.Contains("Energy Meter Position = {\"x\":-350.0,\"y\":80.0}", Cfg(nd));
        }

        // ---- hover cards ----

        [Fact]
        public void HoveringASlotOrAMeterInTheEditorShowsItsCard()
        {
            using var game = new Session();
            game.Run("god Thor");
            // Outside the editor, hovering gives no card.
            Assert.Equal("'Z' has no hover", game.Run("hover Z"));
            game.Run("inventory", "frames 1");
            // In the editor, hovering the dash slot shows a card titled Dash, and the energy
            // meter's card gives the count.
            Assert.Matches(@"\n\s+Dash\n", game.Run("hover AbilityDash", "show"));
            Assert.Contains("10 of 10 energy", game.Run("hover Energy 10/10", "show"));
            string xp = game.Run("hover Level 0", "show");
            Assert.Contains("Experience\n", xp);
            Assert.Contains("Level cap 10", xp);
            // No '$' left in the text means every translation key on the XP card was resolved.
            Assert.DoesNotContain("$", xp);
        }

        // ---- the master switch ----

        [Fact]
        public void EnabledOffHidesTheHudAndGivesNorseDemigodsItsOwnBack()
        {
            using var game = new Session();
            // Fenrir's wolf is out and the layout editor is open when Enabled goes off.
            game.Run("god Fenrir", BlockZ[0], BlockZ[1], BlockZ[2], "inventory", "frames 12");
            string shown = game.Run("set 01_-_General/Enabled false", "frames 12", "show");
            // With the mod off, all three parts hide, their text energy meter returns, the wolf
            // shows as their Wolf status with its own icon, and Fenrir's effect takes IconValkyrie
            // again.
            Assert.Contains("DemigodAbilityBar: hidden\nDemigodMeters: hidden\nDemigodCompanions: hidden", shown);
            Assert.Contains("Energy: 6 / 10", shown);
            Assert.Contains("[Icon: IconAbilityWolf]\n        Wolf 1", shown);
            Assert.Contains("[Icon: IconValkyrie]\n        Fenrir", shown);
            // There is no drag box while the mod is off, even with the editor open.
            Assert.StartsWith("no drag box for Bar", game.Run("drag Bar 10 10"));
            // Turning the mod back on reverses all of this, and the effect wears the bundled
            // Fenrir icon.
            shown = game.Run("set 01_-_General/Enabled true", "frames 12", "show");
            Assert.Contains("DemigodAbilityBar: shown\nDemigodMeters: shown\nDemigodCompanions: shown", shown);
            Assert.DoesNotContain("Energy: 6 / 10", shown);
            Assert.Contains("[Icon: DemigodPanel.Assets.GodIcons.fenrir.png]", shown);
            Assert.Empty(game.Warnings);
        }
    }
}
