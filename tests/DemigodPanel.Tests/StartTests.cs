/*
 * Checks that a fresh Session loads the plug-in without warnings and that K shows the panel with
 * every $dgp_ token translated.
 */
using Xunit;

namespace DemigodPanel.Tests
{
    public class StartTests
    {
        [Fact]
        public void ThePlugInComesUpWithEveryHookAndItsUi()
        {
            using var game = new Session();
            Assert.Contains(game.Log, l => l.Contains("NorseDemigodsUI 0.11.5 loaded."));
            Assert.Empty(game.Warnings);
            string shown = game.Run("key K", "show");
            Assert.Contains("DemigodPanel: shown", shown);
            Assert.DoesNotContain("$dgp_", shown);
        }
    }
}
