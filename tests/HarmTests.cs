/*
 * Checks how harm RPCs from one player against another are judged. Critical harm such as RPCA_Die
 * is refused and recorded as Blocked, or passed and recorded as Cheat when blocking is off. Broad
 * harm such as falls and small pushes passes and is recorded only when BroadHarm is on. Host.Rpc
 * returns whether the call went through, and Host.Findings counts findings. The file also covers
 * the Cheats page layout and the one-time migration of old harm settings.
 */
using System.Linq;
using System.Text.RegularExpressions;
using PeakSentinel.Chinese;
using PeakSentinel.Reporting;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class HarmTests
    {
        /// <summary>
        /// Most recent finding, read to learn the kind or action produced by the last RPC.
        /// </summary>
        private static Finding Last
        {
            get { return Host.Sentinel.Report.Findings.Last(); }
        }

        [Fact]
        public void CriticalHarmIsRefusedByDefaultAndOnlyReportedWhenNotBlocking()
        {
            Host.Load();
            var killer = Host.OwnerOf(Host.Join("Killer"));
            int victim = Host.Join("KillVictim").photonView.ViewID;
            try
            {
                int before = Host.Findings;
                // With the defaults, CriticalHarm and BlockCriticalHarm both on, the kill is
                // refused and exactly one Blocked finding is added.
                Assert.False(Host.Rpc(killer, "RPCA_Die", victim));
                Assert.Equal((before + 1, Kind.Blocked), (Host.Findings, Last.Kind));
                ChinesePlugin.BlockCriticalHarm.Value = false;
                Assert.True(Host.Rpc(killer, "RPCA_Die", victim));
                Assert.Equal((before + 2, Kind.Cheat), (Host.Findings, Last.Kind));
                // With CriticalHarm also off the kill passes and the count stays at before + 2, so
                // no finding is made.
                ChinesePlugin.CriticalHarm.Value = false;
                Assert.True(Host.Rpc(killer, "RPCA_Die", victim));
                Assert.Equal(before + 2, Host.Findings);
            }
            finally
            {
                // Restores the defaults that the first assertions rely on, since the settings
                // outlive this test.
                ChinesePlugin.BlockCriticalHarm.Value = true;
                ChinesePlugin.CriticalHarm.Value = true;
            }
        }

        [Fact]
        public void BroadHarmPassesAndIsOnlyReportedWhenOnWhileAFlingIsLeftToTheFlingRule()
        {
            Host.Load();
            var pusher = Host.OwnerOf(Host.Join("Pusher"));
            int target = Host.Join("Pushed").photonView.ViewID;
            var push = new Vector3(10f, 0f, 0f);
            try
            {
                int before = Host.Findings;
                // BroadHarm is off by default, so both a fall and a 10-unit push pass with no
                // finding.
                Assert.True(Host.Rpc(pusher, "RPCA_Fall", target));
                Assert.True(Host.Rpc(pusher, "RPCA_AddForceAtPosition", target, push));
                Assert.Equal(before, Host.Findings);
                ChinesePlugin.BroadHarm.Value = true;
                Assert.True(Host.Rpc(pusher, "RPCA_Fall", target));
                Assert.Equal((before + 1, Kind.Cheat), (Host.Findings, Last.Kind));
                Assert.True(Host.Rpc(pusher, "RPCA_AddForceAtPosition", target, push));
                Assert.Equal((before + 2, Kind.Cheat), (Host.Findings, Last.Kind));

                // A fling that is not blocked goes on to the push rule, which leaves it alone.
                ChinesePlugin.BlockCriticalHarm.Value = false;
                // A 2000-unit force counts as a fling, and with blocking off it passes; only one
                // finding is added, and its action names the fling in Chinese or English.
                Assert.True(Host.Rpc(pusher, "RPCA_AddForceAtPosition", target, new Vector3(2000f, 0f, 0f)));
                Assert.Equal(before + 3, Host.Findings);
                Assert.Matches("击飞|flung", Last.Action);
            }
            finally
            {
                ChinesePlugin.BroadHarm.Value = false;
                ChinesePlugin.BlockCriticalHarm.Value = true;
            }
        }

        [Fact]
        public void CheatsPageShowsTheTwoRowsInPlaceOfTheHarmRowAndItsHint()
        {
            Host.Load();
            var window = Host.Sentinel.Window;
            bool wasOpen = window.IsOpen;
            window.Open();
            try
            {
                Transform list = window.Page(0).GetComponentInChildren<ScrollRect>(true).content;
                string[] texts = Enumerable.Range(0, list.childCount)
                    .Select(i => string.Join("|", list.GetChild(i).GetComponentsInChildren<TMP_Text>(true).Select(text => text.text))).ToArray();
                bool[] active = Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).gameObject.activeSelf).ToArray();
                // Of the four children, the primary and optional protection rows are visible while
                // the harm row and its hint are hidden; they are still found because inactive
                // children are searched.
                Assert.Equal(new[] { true, true, false, false }, active);
                Assert.Matches("主要防护|Primary", texts[0]);
                Assert.Matches("拦截|Block", texts[0]);
                Assert.Matches("可选防护|Optional", texts[1]);
                Assert.Matches("(?i)击杀|kill", texts[2]);
                Assert.Matches("拦截对其他玩家的伤害|Block harm", texts[2]);
                Assert.Matches("(?i)攻击者会被记录|recorded", texts[3]);
            }
            finally
            {
                // Toggle closes the window only when this test was the one that opened it.
                if (!wasOpen) window.Toggle();
            }
        }

        [Fact]
        public void FirstLoadMigratesTheOldHarmSettingsOnce()
        {
            Host.Load();
            // Counts earlier migration lines in the log, so that only this test's migration is
            // measured.
            int migrations = Regex.Matches(Host.Log, "伤害检测迁移").Count;
            try
            {
                ChinesePlugin.CriticalHarm.Value = false;
                ChinesePlugin.BlockCriticalHarm.Value = false;
                ChinesePlugin.BroadHarm.Value = true;
                // Setting the saved marker back to false makes the next load migrate again,
                // whatever the current values: critical and blocking on, broad off, and the marker
                // is written back as true.
                Host.Reload(edit: text => text.Replace("HarmGroupsMigrated = true", "HarmGroupsMigrated = false"));
                Assert.Equal((true, true, false, true), (ChinesePlugin.CriticalHarm.Value, ChinesePlugin.BlockCriticalHarm.Value,
                    ChinesePlugin.BroadHarm.Value, ChinesePlugin.HarmGroupsMigrated.Value));
                Assert.Contains("HarmGroupsMigrated = true", Host.ConfigText);
                // With the marker true, a reload keeps the player's BroadHarm choice and adds no
                // second migration line.
                ChinesePlugin.BroadHarm.Value = true;
                Host.Reload();
                Assert.True(ChinesePlugin.BroadHarm.Value);
                Assert.Equal(migrations + 1, Regex.Matches(Host.Log, "伤害检测迁移").Count);
            }
            finally
            {
                ChinesePlugin.CriticalHarm.Value = true;
                ChinesePlugin.BlockCriticalHarm.Value = true;
                ChinesePlugin.BroadHarm.Value = false;
            }
        }
    }
}
