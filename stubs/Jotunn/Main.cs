// Stand-in for Jotunn's plug-in itself (Jotunn.Main), its NetworkCompatibility attribute, BindConfigInOrder and
// the global ConfigurationManagerAttributes, written from DemigodPanel's callers: Plugin depends on Main.ModGuid,
// declares itself NotEnforced, and binds every setting through BindConfigInOrder.
// The host loads Main through the Chainloader so that Plugin's hard dependency on it is met.
using System;
using BepInEx;
using BepInEx.Configuration;

namespace Jotunn
{
    [BepInPlugin(ModGuid, ModName, Version)]
    public class Main : BaseUnityPlugin
    {
        public const string ModGuid = "com.jotunn.jotunn";
        public const string ModName = "Jotunn";
        public const string Version = "2.24.0";

        // Jotunn's managers start with it: the custom GUI follows scene loads from here on.
        private void Awake() => _ = Managers.GUIManager.Instance;
    }
}

namespace Jotunn.Configs
{
    // Plugin.cs imports this namespace and uses nothing from it; the namespace only has to exist.
    public static class NamespaceMarker { }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced }

    public enum VersionStrictness { None }

    /// <summary>How strictly a server checks that clients run the mod; nothing enforces it here.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion) { }
    }
}

namespace Jotunn.Extensions
{
    public static class ConfigFileExtensions
    {
        /// <summary>
        /// Binds a setting for the Configuration Manager: synced says so in the description. Every caller passes
        /// sectionOrder false, and no Configuration Manager runs here, so sectionOrder, settingOrder and
        /// customDrawer change nothing.
        /// </summary>
        public static ConfigEntry<T> BindConfigInOrder<T>(this ConfigFile config, string section, string key, T defaultValue,
            string description, bool synced = true, bool sectionOrder = true, bool settingOrder = true,
            AcceptableValueBase acceptableValues = null, Action<ConfigEntryBase> customDrawer = null,
            ConfigurationManagerAttributes configAttributes = null)
        {
            description += synced ? " [Synced with Server]" : " [Not Synced with Server]";
            return config.Bind(section, key, defaultValue, new ConfigDescription(description, acceptableValues, configAttributes));
        }
    }
}

/// <summary>How the Configuration Manager shows a setting (a ConfigDescription tag).</summary>
public sealed class ConfigurationManagerAttributes
{
    public bool? IsAdvanced;
}
