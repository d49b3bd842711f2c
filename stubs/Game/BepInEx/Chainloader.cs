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

        /// <summary>Sets the BepInEx folder, creates its config folder and forgets the plug-ins loaded before.</summary>
        public static void Initialize(string bepInExRoot)
        {
            Paths.SetRoot(bepInExRoot);
            Directory.CreateDirectory(Paths.ConfigPath);
            PluginInfos.Clear();
        }

        /// <summary>
        /// Loads every plug-in type (non-abstract BaseUnityPlugin with [BepInPlugin]) of the
        /// assemblies, each after the ones it depends on (otherwise in the order given). One whose
        /// hard dependency is missing or was skipped is skipped with a warning. Each plug-in gets a
        /// GameObject named after its GUID, and is in PluginInfos before the next one loads.
        /// </summary>
        public static void Start(params Assembly[] assemblies)
        {
            List<PluginInfo> found = new List<PluginInfo>();
            List<Type> types = new List<Type>();
            foreach (Assembly assembly in assemblies ?? new Assembly[0])
            {
                foreach (Type type in TypesOf(assembly))
                {
                    if (type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type))
                    {
                        continue;
                    }
                    BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>(true);
                    if (metadata == null)
                    {
                        continue;
                    }
                    if (found.Any(other => other.Metadata.GUID == metadata.GUID))
                    {
                        Log.LogWarning($"Skipping [{metadata.Name} {metadata.Version}]: another plug-in has the GUID {metadata.GUID}.");
                        continue;
                    }
                    found.Add(PluginInfo.Of(type, metadata));
                    types.Add(type);
                }
            }

            foreach (int index in DependencyOrder(found))
            {
                Load(found[index], types[index]);
            }
        }

        private static IEnumerable<Type> TypesOf(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(type => type != null);
            }
        }

        // Repeatedly takes the first plug-in (in the order given) whose dependencies among the
        // found ones are all taken. Plug-ins caught in a cycle come last, in the order given, and
        // are skipped at load time because a dependency is not loaded yet.
        private static List<int> DependencyOrder(List<PluginInfo> found)
        {
            List<int> order = new List<int>();
            HashSet<string> taken = new HashSet<string>();
            List<int> left = Enumerable.Range(0, found.Count).ToList();
            while (left.Count > 0)
            {
                int next = left.FirstOrDefault(index => found[index].Dependencies.All(dependency =>
                    taken.Contains(dependency.DependencyGUID) || !found.Any(other => other.Metadata.GUID == dependency.DependencyGUID)), -1);
                if (next < 0)
                {
                    order.AddRange(left);
                    break;
                }
                order.Add(next);
                taken.Add(found[next].Metadata.GUID);
                left.Remove(next);
            }
            return order;
        }

        private static void Load(PluginInfo info, Type type)
        {
            BepInPlugin metadata = info.Metadata;
            string name = $"[{metadata.Name} {metadata.Version}]";
            if (PluginInfos.ContainsKey(metadata.GUID))
            {
                Log.LogWarning($"Skipping {name}: a plug-in with the GUID {metadata.GUID} is already loaded.");
                return;
            }
            List<string> missing = info.Dependencies
                .Where(dependency => dependency.Flags == BepInDependency.DependencyFlags.HardDependency && !PluginInfos.ContainsKey(dependency.DependencyGUID))
                .Select(dependency => dependency.DependencyGUID)
                .ToList();
            if (missing.Count > 0)
            {
                Log.LogWarning($"Could not load {name} because it has missing dependencies: {string.Join(", ", missing)}");
                return;
            }

            Log.LogInfo($"Loading {name}");
            PluginInfos[metadata.GUID] = info;
            try
            {
                UnityEngine.GameObject holder = new UnityEngine.GameObject(metadata.GUID);
                BaseUnityPlugin instance = holder.AddComponent(type) as BaseUnityPlugin;
                if (info.Instance == null)
                {
                    info.Instance = instance;
                }
            }
            catch (Exception exception)
            {
                if (exception is TargetInvocationException && exception.InnerException != null)
                {
                    exception = exception.InnerException;
                }
                Log.LogError($"Error loading {name}: {exception}");
            }
            if (info.Instance == null)
            {
                // The plug-in was never created: it counts as not loaded for those that need it.
                PluginInfos.Remove(metadata.GUID);
            }
        }
    }
}
