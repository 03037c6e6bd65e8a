// Stand-in for Jotunn's CommandManager/ConsoleCommand, ItemManager and AssetUtils, written from DemigodPanel's
// callers: Perf registers its dgp_perf console command, RunestoneRules waits for ItemManager.OnItemsRegistered,
// AbilityView and SlotArt load embedded PNGs through AssetUtils.LoadImage.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public virtual bool IsCheat => false;
        public abstract void Run(string[] args);
    }
}

namespace Jotunn.Managers
{
    public class CommandManager
    {
        private readonly List<ConsoleCommand> _commands = new();

        public static CommandManager Instance { get; } = new CommandManager();

        public void AddConsoleCommand(ConsoleCommand cmd)
        {
            if (cmd == null) throw new ArgumentNullException(nameof(cmd));
            if (_commands.Any(c => string.Equals(c.Name, cmd.Name, StringComparison.OrdinalIgnoreCase)))
            {
                LocalizationManager.Log.LogWarning($"Console command '{cmd.Name}' is already registered; skipped.");
                return;
            }
            _commands.Add(cmd);
        }

        /// <summary>
        /// host: runs a line typed into the console: its first word names the command, the rest are its arguments.
        /// A cheat command runs only when cheats are allowed. Returns false when no command ran.
        /// </summary>
        public bool RunConsoleLine(string line, bool cheatsAllowed = false)
        {
            string[] words = (line ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            ConsoleCommand cmd = words.Length == 0 ? null
                : _commands.FirstOrDefault(c => string.Equals(c.Name, words[0], StringComparison.OrdinalIgnoreCase));
            if (cmd == null || cmd.IsCheat && !cheatsAllowed) return false;
            cmd.Run(words.Skip(1).ToArray());
            return true;
        }
    }

    public static class ItemManager
    {
        /// <summary>Raised once the game's item and recipe lists are filled.</summary>
        public static event Action OnItemsRegistered;

        /// <summary>host: the items are in ObjectDB.</summary>
        public static void RaiseItemsRegistered() => OnItemsRegistered?.Invoke();
    }
}

namespace Jotunn.Utils
{
    public static class AssetUtils
    {
        /// <summary>Loads PNG data into the texture, which takes the image's size; false for anything else.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data) => tex != null && ImageConversion.LoadImage(tex, data);
    }
}
