// Stand-in for BepInEx 5's plug-in side (BepInPlugin, BepInDependency, BaseUnityPlugin, Paths, PluginInfo and the
// Chainloader), written from DemigodPanel's callers: Plugin declares its id and dependencies and reads its Config and
// Logger; CheckNdVersion and PovTree read Chainloader.PluginInfos. The host loads plug-ins with Chainloader.Load.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var parsed) ? parsed : null;
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2,
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        /// <summary>A hard dependency that must be at least this version.</summary>
        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion)
            : this(DependencyGUID) => MinimumVersion = new Version(MinimumDependencyVersion);

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public Version MinimumVersion { get; }
    }

    /// <summary>
    /// ConfigPath can be set here by the host, while in BepInEx it has a private setter and is
    /// filled in from the BepInEx folder at start-up.
    /// </summary>
    public static class Paths
    {
        /// <summary>host: where the plug-ins' .cfg files live.</summary>
        public static string ConfigPath { get; set; } =
            Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public BaseUnityPlugin Instance { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>()
                ?? throw new InvalidOperationException(GetType().FullName + " has no BepInPlugin attribute.");
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }

    namespace Bootstrap
    {
        public static class Chainloader
        {
            internal static readonly ManualLogSource Log = new("BepInEx");
            private static GameObject _manager;

            /// <summary>Every loaded plug-in by GUID (host: tests may add or clear entries).</summary>
            public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();

            /// <summary>
            /// host: loads the plug-in types, each after the ones it depends on, as components of one manager object.
            /// A plug-in whose hard dependency is missing, or whose dependency is older than it asks for, is refused
            /// and the reason logged.
            /// </summary>
            public static void Load(params Type[] pluginTypes)
            {
                var byGuid = new Dictionary<string, Type>();
                foreach (Type type in pluginTypes)
                {
                    BepInPlugin meta = type.GetCustomAttribute<BepInPlugin>();
                    if (meta == null || !typeof(BaseUnityPlugin).IsAssignableFrom(type))
                        Log.LogWarning($"Skipping {type.FullName}: not a BepInEx plug-in.");
                    else if (meta.Version == null)
                        Log.LogWarning($"Skipping {type.FullName}: its version is not a valid version.");
                    else
                        byGuid[meta.GUID] = type;
                }

                var ordered = new List<Type>();
                var seen = new HashSet<Type>();
                void Visit(Type type)
                {
                    if (!seen.Add(type)) return;
                    foreach (BepInDependency dependency in type.GetCustomAttributes<BepInDependency>())
                        if (byGuid.TryGetValue(dependency.DependencyGUID, out Type needed)) Visit(needed);
                    ordered.Add(type);
                }
                foreach (Type type in byGuid.Values) Visit(type);

                // The main-thread queue starts here, on the game thread, before any plug-in can post to it.
                _ = ThreadingHelper.Instance;
                // BepInEx also marks its BepInEx_Manager object with DontDestroyOnLoad so that it
                // outlives scene changes; this stub only creates the object once and reuses it on
                // later Load calls.
                if (_manager == null) _manager = new GameObject("BepInEx_Manager");

                foreach (Type type in ordered)
                {
                    BepInPlugin meta = type.GetCustomAttribute<BepInPlugin>();
                    if (PluginInfos.ContainsKey(meta.GUID))
                    {
                        Log.LogWarning($"Skipping [{meta.Name} {meta.Version}]: a plug-in with GUID {meta.GUID} is already loaded.");
                        continue;
                    }

                    var missing = new List<string>();
                    foreach (BepInDependency dependency in type.GetCustomAttributes<BepInDependency>())
                    {
                        string wanted = dependency.DependencyGUID
                            + (dependency.MinimumVersion != null ? " v" + dependency.MinimumVersion + " or newer" : string.Empty);
                        if (!PluginInfos.TryGetValue(dependency.DependencyGUID, out PluginInfo found))
                        {
                            if (dependency.Flags == BepInDependency.DependencyFlags.HardDependency) missing.Add(wanted);
                        }
                        else if (dependency.MinimumVersion != null && found.Metadata.Version < dependency.MinimumVersion)
                            missing.Add($"{wanted} (found v{found.Metadata.Version})");
                    }
                    if (missing.Count > 0)
                    {
                        Log.LogError($"Could not load [{meta.Name} {meta.Version}] because it has missing dependencies: "
                            + string.Join(", ", missing));
                        continue;
                    }

                    Log.LogInfo($"Loading [{meta.Name} {meta.Version}]");
                    var info = new PluginInfo { Metadata = meta };
                    PluginInfos[meta.GUID] = info;
                    try
                    {
                        info.Instance = (BaseUnityPlugin)_manager.AddComponent(type);
                    }
                    catch (Exception e)
                    {
                        PluginInfos.Remove(meta.GUID);
                        Log.LogError($"Error loading [{meta.Name} {meta.Version}]: {(e as TargetInvocationException)?.InnerException ?? e}");
                    }
                }
            }
        }
    }
}
