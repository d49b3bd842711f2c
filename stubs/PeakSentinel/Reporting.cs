// Stand-in for the host mod's report, written for this project: not the mod's code.
// Rule: every finding goes through Add, which keeps it, writes its line to the log and posts it to the
// game's feed; Refuse records harm as Blocked (running the repair) when it is blocked, else as Cheat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using BepInEx;
using BepInEx.Logging;
using Photon.Pun;

namespace PeakSentinel.Reporting
{
    using Player = Photon.Realtime.Player;

    public enum Kind
    {
        Cheat,
        Suspicious,
        Blocked,
        Recovered,
        Kicked,
        Fix,
        Notice
    }

    public enum Category
    {
        Cheats,
        Items,
        Other
    }

    public sealed class Finding
    {
        public DateTime Time;
        public string Name;
        public Kind Kind;
        public Category Category;
        public string Action;
        public string Result;
    }

    // Players the host trusts, by UserId: their actions are let through.
    public sealed class TrustList
    {
        private readonly HashSet<string> _trusted = new HashSet<string>(StringComparer.Ordinal);

        public bool IsTrusted(Player player)
        {
            return _trusted.Contains(player.UserId);
        }

        public void Trust(Player player)
        {
            _trusted.Add(player.UserId);
        }

        public void Distrust(Player player)
        {
            _trusted.Remove(player.UserId);
        }
    }

    public sealed class Report
    {
        private readonly ManualLogSource _log;
        private readonly List<Finding> _findings = new List<Finding>();

        public Report(ManualLogSource log)
        {
            _log = log;
        }

        public TrustList Trust { get; } = new TrustList();

        public IReadOnlyList<Finding> Findings
        {
            get { return _findings; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Refuse(Player culprit, Category category, string tag, string action, bool block, Action repair)
        {
            Add(culprit, block ? Kind.Blocked : Kind.Cheat, category, action, block ? "refused" : string.Empty);
            if (block && repair != null) repair();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(Player player, Kind kind, Category category, string action, string result)
        {
            var finding = new Finding
            {
                Time = DateTime.Now,
                Name = player == null ? "?" : player.NickName,
                Kind = kind,
                Category = category,
                Action = action ?? string.Empty,
                Result = result ?? string.Empty
            };
            _findings.Add(finding);
            _log.LogInfo(LineOf(finding));
            var feed = UnityEngine.Object.FindObjectOfType<PlayerConnectionLog>();
            if (feed != null)
                feed.AddMessage("<color=#" + ColorOf(kind) + ">[Sentinel] <noparse>" + finding.Name + "</noparse> " + Tail(finding) + "</color>");
        }

        // Writes the report file beside the BepInEx folder's config and returns its path.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Export()
        {
            var text = new StringBuilder();
            text.AppendLine("Sentinel report");
            text.AppendLine("Room: " + (PhotonNetwork.CurrentRoom == null ? "-" : PhotonNetwork.CurrentRoom.Name));
            text.AppendLine("Findings: " + _findings.Count);
            text.AppendLine();
            foreach (var finding in _findings) text.AppendLine(LineOf(finding));
            var path = Path.Combine(Paths.BepInExRootPath, "PeakSentinel-report.txt");
            File.WriteAllText(path, text.ToString());
            return path;
        }

        public static string LineOf(Finding finding)
        {
            return "[" + finding.Time.ToString("HH:mm:ss") + "] " + finding.Kind + " " + finding.Category + " <noparse>" + finding.Name + "</noparse> " + Tail(finding);
        }

        private static string Tail(Finding finding)
        {
            return finding.Result.Length == 0 ? finding.Action : finding.Action + " " + finding.Result;
        }

        private static string ColorOf(Kind kind)
        {
            switch (kind)
            {
                case Kind.Cheat:
                case Kind.Blocked:
                case Kind.Kicked:
                    return "FF6060";
                case Kind.Suspicious:
                    return "FFA040";
                case Kind.Fix:
                case Kind.Recovered:
                    return "70DC70";
                default:
                    return "C8A070";
            }
        }
    }
}
