// Stand-in for BepInEx 5, written for this project: the plug-in attributes, the folder paths,
// PluginInfo and BaseUnityPlugin. Only the members that the project and its starter use.

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    /// <summary>Marks a class as a BepInEx plug-in and gives its GUID, name and version.</summary>
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new System.Version(Version);
        }

        public string GUID { get; }

        public string Name { get; }

        public Version Version { get; }
    }

    /// <summary>Declares that a plug-in needs another plug-in, by GUID. Every dependency here is hard.</summary>
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
            this.DependencyGUID = DependencyGUID;
        }

        public string DependencyGUID { get; }
    }

    /// <summary>The BepInEx folders. The starter sets the root; config sits under it.</summary>
    public static class Paths
    {
        public static string BepInExRootPath { get; internal set; }

        public static string ConfigPath
        {
            get { return Path.Combine(BepInExRootPath, "config"); }
        }
    }

    /// <summary>What is known of a loaded plug-in.</summary>
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }

        public BaseUnityPlugin Instance { get; internal set; }

        internal IEnumerable<BepInDependency> Dependencies { get; set; }

        internal Type PluginType { get; set; }
    }

    /// <summary>
    /// The base of every plug-in. Its constructor reads the class's [BepInPlugin] and sets
    /// Logger (named after the plug-in) and Config (&lt;ConfigPath&gt;/&lt;GUID&gt;.cfg).
    /// </summary>
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true, metadata);
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}
