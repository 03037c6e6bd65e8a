/*
 * Starts a Session whose folder holds a Demigods.yaml giving Surtr a reduced kit. It then checks
 * that every place the panel describes Surtr (the weapon tooltip, the Perks pages Gear and Growth,
 * and the Pantheon card) drops the parts tied to the removed powers. It also checks that Thor's
 * tooltip is unchanged.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace DemigodPanel.Tests
{
    // A server's Demigods.yaml changes a god's kit, and the panel adapts to it.
    public class KitJobTests
    {
        [Fact]
        public void AChangedKitLosesWhatNoLongerFitsAndTheOtherGodsKeepTheirOwn()
        {
            // Surtr without Flame Body and without his surtlings.
            string[] kit = { "AbilityFireball", "AbilitySlash", "AbilityCrush", "AbilityBurningGround", "AbilityElementalShield",
                "AbilityDrainBlood", "AttributeColdBlood", "AttributeBearStrength", "AttributeTitanLegs" };
            // `prepare` writes the file before the game starts, with each power as a "  - Name"
            // list item under "Surtr:".
            using var game = new Session(prepare: dir => File.WriteAllText(Path.Combine(dir, "Demigods.yaml"),
                "Surtr:\n" + string.Concat(kit.Select(power => "  - " + power + "\n"))));
            // The Session log must report the change for Surtr.
            Assert.Contains(game.Log, l => l.Contains("This server's Demigods.yaml changes Surtr:"));

            string tip = game.Run("god Surtr", "give AxeIron", "tooltip AxeIron");
            Assert.Contains("Surtr", tip);
            Assert.DoesNotContain("Flame Body", tip);
            string gear = game.Run("key K", "click Perks", "click Gear", "show");
            Assert.Contains("Gear", gear);
            Assert.DoesNotContain("Best  Axes, swords and polearms", gear);
            string growth = game.Run("click Growth", "show");
            Assert.Contains("Surtr earns XP from:", growth);
            Assert.DoesNotContain("Your surtlings' hits earn you XP.", growth);
            string card = game.Run("click Pantheon", "click Surtr", "show");
            Assert.Contains("The lord of the Fire realm", card);
            Assert.DoesNotContain("Your surtlings' hits earn you XP.", card);

            // Thor, whom the file does not name, keeps his favoured-weapon line.
            Assert.Contains("Thor · favoured weapon", game.Run("key K", "god Thor", "give SledgeIron", "tooltip SledgeIron"));
        }
    }
}
