// Loads the game stand-in, the host mod and the plug-in the way the start does, once for the run
// (Harmony patches last for the process), and drives the game as it would be driven.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using ExitGames.Client.Photon;
using PeakSentinel.Chinese;
using PeakSentinel.Patches;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Tests.EnglishFirst", "Tests")]

namespace Tests
{
    // The English run comes first: the Chinese run changes the host's static texts for the process.
    public sealed class EnglishFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(collection => collection.DisplayName.Contains("English") ? 0 : 1).ThenBy(collection => collection.DisplayName, StringComparer.Ordinal);
        }
    }

    internal static class Host
    {
        internal const string Guid = "peaksentinel.enhance.chinese";

        private static readonly StringBuilder Output = new StringBuilder();
        private static string _language;
        private static int _nextActor = 100;

        internal static string Root { get; private set; }

        internal static PeakSentinel.Plugin Sentinel
        {
            get { return (PeakSentinel.Plugin)Chainloader.PluginInfos["peaksentinel"].Instance; }
        }

        internal static ChinesePlugin Plugin
        {
            get { return (ChinesePlugin)Chainloader.PluginInfos[Guid].Instance; }
        }

        internal static int Findings
        {
            get { return Host.Sentinel.Report.Findings.Count; }
        }

        internal static string Log
        {
            get { lock (Output) return Output.ToString(); }
        }

        internal static string Feed
        {
            get { return GameWorld.Feed.text.text; }
        }

        internal static string ConfigText
        {
            get { return File.ReadAllText(Path.Combine(Paths.ConfigPath, Guid + ".cfg")); }
        }

        internal static string HostConfigText
        {
            get { return File.ReadAllText(Path.Combine(Paths.ConfigPath, "peaksentinel.cfg")); }
        }

        // Loads the plug-in in this language, unless it runs in it already.
        internal static void Load(string language = "zh-CN")
        {
            if (_language != language) Reload(language);
        }

        // Starts the plug-in again, as a restart of the game would, after an optional edit of its file.
        internal static void Reload(string language = "zh-CN", Func<string, string> edit = null)
        {
            if (Root == null)
            {
                Console.SetOut(new Tee(Console.Out));
                Root = Path.Combine(Path.GetTempPath(), "sentinel-tests-" + Guid + "-" + Environment.ProcessId);
                if (Directory.Exists(Root)) Directory.Delete(Root, true);
                Chainloader.Initialize(Root);
                GameWorld.Boot();
                File.WriteAllText(Path.Combine(Paths.ConfigPath, Guid + ".cfg"), "[General]\nLanguage = " + language + "\n");
                Chainloader.Start(typeof(PeakSentinel.Plugin).Assembly, typeof(ChinesePlugin).Assembly);
            }
            else
            {
                UnityEngine.Object.Destroy(Plugin.gameObject);
                Chainloader.PluginInfos.Remove(Guid);
                string path = Path.Combine(Paths.ConfigPath, Guid + ".cfg");
                string text = Regex.Replace(File.ReadAllText(path), "(?m)^Language = .*$", "Language = " + language);
                File.WriteAllText(path, edit == null ? text : edit(text));
                Chainloader.Start(typeof(ChinesePlugin).Assembly);
            }
            _language = language;
        }

        // Another player joins the room, with a character of their own.
        internal static Character Join(string nickName)
        {
            int actor = ++_nextActor;
            return GameWorld.Join(actor, nickName, "user-" + actor);
        }

        internal static Photon.Realtime.Player OwnerOf(Character character)
        {
            return character.photonView.Owner;
        }

        // An RPC arrives from sender for the view, as PUN hands it to the host.
        internal static bool Rpc(Photon.Realtime.Player sender, string method, int viewId, params object[] arguments)
        {
            var rpc = new Hashtable { [(byte)0] = viewId, [(byte)3] = method, [(byte)4] = arguments };
            return SentinelHooks.Router.Inspect(rpc, sender);
        }

        internal static void Wait(float seconds)
        {
            Time.time += seconds;
            Time.unscaledTime += seconds;
        }

        private sealed class Tee : TextWriter
        {
            private readonly TextWriter _inner;

            internal Tee(TextWriter inner)
            {
                _inner = inner;
            }

            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }

            public override void Write(char value)
            {
                lock (Output) Output.Append(value);
                _inner.Write(value);
            }

            public override void Write(string value)
            {
                lock (Output) Output.Append(value);
                _inner.Write(value);
            }
        }
    }
}
