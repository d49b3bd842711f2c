// Stand-in for BepInEx 5, written for this project: the plug-in attributes, the folder paths,
// PluginInfo and BaseUnityPlugin. Only the members that the project and its starter use.

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    /// <summary>Marks a class as a BepInEx plug-in and gives its GUID, name and version.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            VersionString = Version;
            this.Version = ParseVersion(Version);
        }

        public string GUID { get; }

        public string Name { get; }

        /// <summary>The version as written in the attribute.</summary>
        public string VersionString { get; }

        /// <summary>The version parsed leniently: the leading "1.2.3" part, at least two numbers, 0.0 when there is none.</summary>
        public Version Version { get; }

        private static Version ParseVersion(string text)
        {
            List<int> parts = new List<int>();
            if (text != null)
            {
                foreach (string piece in text.Trim().TrimStart('v', 'V').Split('.'))
                {
                    int length = 0;
                    while (length < piece.Length && char.IsDigit(piece[length]))
                    {
                        length++;
                    }
                    if (length == 0 || !int.TryParse(piece.Substring(0, length), out int number))
                    {
                        break;
                    }
                    parts.Add(number);
                    if (length < piece.Length || parts.Count == 4)
                    {
                        break;
                    }
                }
            }
            while (parts.Count < 2)
            {
                parts.Add(0);
            }
            switch (parts.Count)
            {
                case 2:
                    return new Version(parts[0], parts[1]);
                case 3:
                    return new Version(parts[0], parts[1], parts[2]);
                default:
                    return new Version(parts[0], parts[1], parts[2], parts[3]);
            }
        }
    }

    /// <summary>Declares that a plug-in needs (hard) or can use (soft) another plug-in, by GUID.</summary>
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

        public string DependencyGUID { get; }

        public DependencyFlags Flags { get; }
    }

    /// <summary>The BepInEx folders. The starter sets the root; config and plugins sit under it.</summary>
    public static class Paths
    {
        private static string _root;

        /// <summary>The BepInEx folder; "BepInEx" under the working directory until SetRoot is called.</summary>
        public static string BepInExRootPath
        {
            get { return _root ?? Path.Combine(Directory.GetCurrentDirectory(), "BepInEx"); }
        }

        public static string ConfigPath
        {
            get { return Path.Combine(BepInExRootPath, "config"); }
        }

        public static string PluginPath
        {
            get { return Path.Combine(BepInExRootPath, "plugins"); }
        }

        public static void SetRoot(string bepInExRoot)
        {
            if (string.IsNullOrEmpty(bepInExRoot))
            {
                throw new ArgumentException("The BepInEx folder must be given.", nameof(bepInExRoot));
            }
            _root = Path.GetFullPath(bepInExRoot);
        }
    }

    /// <summary>What is known of a loaded plug-in.</summary>
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }

        public BaseUnityPlugin Instance { get; internal set; }

        public IEnumerable<BepInDependency> Dependencies { get; internal set; }

        /// <summary>The path of the plug-in's assembly.</summary>
        public string Location { get; internal set; }

        internal Type PluginType { get; private set; }

        internal static PluginInfo Of(Type pluginType, BepInPlugin metadata)
        {
            return new PluginInfo
            {
                PluginType = pluginType,
                Metadata = metadata,
                Dependencies = pluginType.GetCustomAttributes<BepInDependency>(true),
                Location = pluginType.Assembly.Location,
            };
        }

        public override string ToString()
        {
            return Metadata == null ? "(no metadata)" : Metadata.Name + " " + Metadata.Version;
        }
    }

    /// <summary>
    /// The base of every plug-in. Its constructor reads the class's [BepInPlugin] and sets Info,
    /// Logger (named after the plug-in) and Config (&lt;ConfigPath&gt;/&lt;GUID&gt;.cfg).
    /// </summary>
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>(true);
            if (metadata == null)
            {
                throw new InvalidOperationException("Plug-in type " + GetType().FullName + " has no [BepInPlugin] attribute.");
            }

            // The Chainloader registers the info before it creates the plug-in, so that the
            // plug-in's Awake already finds itself in PluginInfos.
            PluginInfo info;
            if (!Chainloader.PluginInfos.TryGetValue(metadata.GUID, out info) || info.Instance != null || info.PluginType != GetType())
            {
                info = PluginInfo.Of(GetType(), metadata);
            }
            info.Instance = this;
            Info = info;

            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true, metadata);
        }

        public PluginInfo Info { get; }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}
