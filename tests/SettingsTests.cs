using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using PeakSentinel.Chinese;
using PeakSentinel.Patches;
using Photon.Pun;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        private static string Set(string text, string key, string value)
        {
            return Regex.Replace(text, "(?m)^" + key + " = .*$", key + " = " + value);
        }

        [Fact]
        public void FirstLoadWritesEveryEntry()
        {
            Host.Load();
            Host.Reload(edit: text => "[General]\nLanguage = zh-CN\n");
            string config = Host.ConfigText;
            foreach (string key in new[] { "Notifications", "MaxNotifications", "FontSize", "ShowCheat", "ShowSuspicious", "ShowFix", "ShowNotice", "FixCheckpointRestore",
                "AllowSporeExplosionVfx", "IgnorePoisonStatusLock", "CriticalHarm", "BlockCriticalHarm", "BroadHarm", "HarmGroupsMigrated", "ItemBlacklistEnabled", "NoticeDefaultOffApplied" })
                Assert.Matches("(?m)^" + key + " = ", config);
        }

        [Fact]
        public void NoticeIsTurnedOffOnlyOnce()
        {
            Host.Load();
            try
            {
                Host.Reload(edit: text => Set(Set(text, "ShowNotice", "true"), "NoticeDefaultOffApplied", "true"));
                Assert.True(ChinesePlugin.ShowNotice.Value);
                Host.Reload(edit: text => Set(Set(text, "ShowNotice", "true"), "NoticeDefaultOffApplied", "false"));
                Assert.False(ChinesePlugin.ShowNotice.Value);
                Assert.Matches("(?m)^NoticeDefaultOffApplied = true", Host.ConfigText);
            }
            finally
            {
                ChinesePlugin.ShowNotice.Value = false;
            }
        }

        [Fact]
        public void ObsoleteKeysAreRemovedFromTheFile()
        {
            Host.Load();
            Host.Reload(edit: text => text + "\n[Protection]\nBlockGameItemSpawn = true\nItemDetectOnly = true\n\n[Cheat detection]\nBlockBroadHarm = true\n");
            string config = Host.ConfigText;
            Assert.DoesNotContain("BlockGameItemSpawn", config);
            Assert.DoesNotContain("ItemDetectOnly", config);
            Assert.DoesNotContain("BlockBroadHarm", config);
            Assert.Contains("ItemBlacklistEnabled = true", config);
        }

        [Fact]
        public void EnglishWritesEnglishDescriptions()
        {
            Host.Load();
            Assert.Contains("## 在游戏内通知中显示“作弊或已拦截”类消息（红色）。", Host.ConfigText);
            try
            {
                Host.Reload("en");
                string config = Host.ConfigText;
                Assert.Contains("## Show cheat/blocked findings in-game (red).", config);
                Assert.Contains("## Internal marker: old harm settings were migrated to critical on, broad off. Do not edit.", config);
                Assert.DoesNotContain("在游戏内通知中显示", config);
            }
            finally
            {
                Host.Load();
            }
        }

        [Fact]
        public void DestroyRemovesThePatches()
        {
            Host.Load();
            var target = typeof(PeakSentinel.Network.RpcRouter).GetMethod("Inspect");
            Assert.Contains(Host.Guid, Harmony.GetPatchInfo(target).Owners);
            try
            {
                UnityEngine.Object.Destroy(Host.Plugin.gameObject);
                var info = Harmony.GetPatchInfo(target);
                Assert.True(info == null || !info.Owners.Contains(Host.Guid));
            }
            finally
            {
                Host.Reload();
            }
            Assert.Contains(Host.Guid, Harmony.GetPatchInfo(target).Owners);
        }
    }

    public class FlightWaterTests
    {
        [Fact]
        public void CharactersInWaterAreNotFlying()
        {
            Host.Load();
            int findings = Host.Sentinel.Report.Findings.Count;
            var swimmer = Host.Join("Swimmer");
            swimmer.data.isInWater = true;
            Assert.Equal("in water / swimming", Host.Sentinel.Flight.Check(swimmer, 5f));
            var wader = Host.Join("Wader");
            var water = new UnityEngine.GameObject("Water");
            try
            {
                water.AddComponent<WaterZone>().Enter(wader);
                Assert.Equal("in water", SentinelHooks.Environment.ReasonOf(wader));
                Assert.Equal("in water", Host.Sentinel.Flight.Check(wader, 5f));
            }
            finally
            {
                UnityEngine.Object.Destroy(water);
            }
            Assert.Equal(findings, Host.Sentinel.Report.Findings.Count);
        }

        [Fact]
        public void FinalAscentFloodExplainsFlight()
        {
            Host.Load();
            var climber = Host.Join("Climber");
            var properties = PhotonNetwork.CurrentRoom.CustomProperties;
            int findings = Host.Sentinel.Report.Findings.Count;
            try
            {
                properties["TFA"] = true;
                properties["APOW"] = "flood";
                Assert.Equal("True Final Ascent: flood water", Host.Sentinel.Flight.Check(climber, 5f));
                Assert.Equal(findings, Host.Sentinel.Report.Findings.Count);
                properties["APOW"] = "wind";
                properties["APOP"] = "flood";
                Assert.Equal("True Final Ascent: wind", Host.Sentinel.Flight.Check(climber, 1f));
                properties.Remove("APOW");
                properties["APOP"] = "TSUNAMI";
                Assert.Equal("True Final Ascent: TSUNAMI water", Host.Sentinel.Flight.Check(climber, 1f));
                properties["TFA"] = false;
                Assert.Null(Host.Sentinel.Flight.Check(climber, 1f));
            }
            finally
            {
                properties.Remove("TFA");
                properties.Remove("APOW");
                properties.Remove("APOP");
            }
        }
    }
}
