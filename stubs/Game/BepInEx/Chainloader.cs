// Stand-in for BepInEx 5's Chainloader, written for this project: it loads the plug-in types of
// the assemblies that the starter hands it, each after its dependencies.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        /// <summary>The loaded plug-ins by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Sets the BepInEx folder and creates its config folder.</summary>
        public static void Initialize(string bepInExRoot)
        {
            Paths.BepInExRootPath = bepInExRoot;
            Directory.CreateDirectory(Paths.ConfigPath);
        }

        /// <summary>
        /// Loads every plug-in type (a class with [BepInPlugin]) of the assemblies, each after the
        /// ones it depends on (otherwise in the order given). One whose dependency is not loaded is
        /// skipped with a warning. Each plug-in gets a GameObject named after its GUID, and is in
        /// PluginInfos before it is created.
        /// </summary>
        public static void Start(params Assembly[] assemblies)
        {
            List<PluginInfo> pending = new List<PluginInfo>();
            foreach (Assembly assembly in assemblies)
            {
                foreach (Type type in assembly.GetTypes())
                {
                    BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                    if (metadata != null)
                    {
                        pending.Add(new PluginInfo { Metadata = metadata, Dependencies = type.GetCustomAttributes<BepInDependency>(), PluginType = type });
                    }
                }
            }
            while (pending.Count > 0)
            {
                Load(pending[0], pending);
            }
        }

        // Loads the pending plug-ins that this one depends on, then this one.
        private static void Load(PluginInfo info, List<PluginInfo> pending)
        {
            pending.Remove(info);
            foreach (BepInDependency dependency in info.Dependencies)
            {
                PluginInfo needed = pending.Find(other => other.Metadata.GUID == dependency.DependencyGUID);
                if (needed != null)
                {
                    Load(needed, pending);
                }
            }

            BepInPlugin metadata = info.Metadata;
            string name = $"[{metadata.Name} {metadata.Version}]";
            List<string> missing = info.Dependencies.Select(dependency => dependency.DependencyGUID).Where(guid => !PluginInfos.ContainsKey(guid)).ToList();
            if (missing.Count > 0)
            {
                Log.LogWarning($"Could not load {name} because it has missing dependencies: {string.Join(", ", missing)}");
                return;
            }

            Log.LogInfo($"Loading {name}");
            PluginInfos[metadata.GUID] = info;
            info.Instance = (BaseUnityPlugin)new UnityEngine.GameObject(metadata.GUID).AddComponent(info.PluginType);
        }
    }
}
