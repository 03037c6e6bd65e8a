// Stand-in for the Path of Valheiman mod, written from DemigodPanel's callers (Nd/PovTree.cs): its plug-in Guid
// and the skill tree window's static IsOpen, which the host opens and closes; draws no tree.
using BepInEx;

namespace PathOfValheiman
{
    [BepInPlugin(Guid, "Path of Valheiman", "1.0.0")]
    public class PathOfValheimanPlugin : BaseUnityPlugin
    {
        public const string Guid = "treextr.pathofvalheiman";

        private void Awake() => PassiveTree.UI.TreeWindow.IsOpen = false;
    }
}

namespace PassiveTree.UI
{
    public static class TreeWindow
    {
        /// <summary>Whether the skill tree is open (host: set by the player opening or closing it).</summary>
        public static bool IsOpen { get; set; }
    }
}
