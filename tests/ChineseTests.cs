/*
 * Checks that the plugin shows the host mod's English in Chinese wherever it appears: the window's
 * tabs, labels and hints, the host's config comments, the findings in the feed and log, and the
 * exported report. Fonts are checked too. The window's and the feed's fonts must carry the game's
 * simplified Chinese font as a fallback, even a font first met before the game's swapper exists.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PeakSentinel.Chinese;
using PeakSentinel.Reporting;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ChineseTests
    {
        private static string[] Labels(Transform root)
        {
            return root.GetComponentsInChildren<TMP_Text>(true).Select(label => label.text).ToArray();
        }

        [Fact]
        public void WindowShowsChineseTabsLabelsAndHintsWithChineseFallbackFont()
        {
            Host.Load();
            Host.Sentinel.Window.Open();
            Transform canvas = Host.Sentinel.Window.Page(0).parent;
            // The tab row is the canvas's first child, so its labels are the tab buttons in order.
            Assert.Equal(new[] { "作弊", "物品", "玩家", "日志" }, Labels(canvas.GetChild(0)));
            var cheats = Labels(Host.Sentinel.Window.Page(0));
            Assert.Contains("检测对其他玩家的击杀、推搡和诅咒", cheats);
            Assert.Contains("即使没有拦截，攻击者会被记录在日志里。", cheats);
            Assert.Contains("拦截作弊物品刷出", Labels(Host.Sentinel.Window.Page(1)));
            Assert.Contains("导出报告", Labels(Host.Sentinel.Window.Page(3)));
            // The window gives every label one shared font, so the first label's font stands for
            // all of them.
            var font = canvas.GetComponentInChildren<TMP_Text>(true).font;
            Assert.Contains(FontFallbackSwapper.instance.simplifiedChineseFont, font.fallbackFontAssetTable);

            // A font first seen before the game has its swapper gets the swapper's font once it has.
            var swapper = FontFallbackSwapper.instance;
            var early = TMP_FontAsset.CreateFontAsset(Font.CreateDynamicFontFromOSFont(new[] { "Early" }, 18));
            FontFallbackSwapper.instance = null;
            // The finally puts the swapper back even if Ensure throws while there is none; the
            // second Ensure must then add the fallback.
            try { FontFallback.Ensure(early); }
            finally { FontFallbackSwapper.instance = swapper; }
            FontFallback.Ensure(early);
            Assert.Contains(swapper.simplifiedChineseFont, early.fallbackFontAssetTable);
        }

        [Fact]
        public void HostConfigCommentsAreChinese()
        {
            // A start rewrites them; the host writes English ones again when one of its settings changes.
            Host.Reload();
            // The first two "## " lines are skipped; the three left are the setting descriptions
            // in the order the file holds them.
            var comments = Host.HostConfigText.Split('\n').Where(line => line.StartsWith("## ")).Skip(2);
            Assert.Equal(new[] { "## 拦截检测到的对其他玩家的伤害。", "## 检测玩家对其他玩家的击杀、推搡和诅咒。", "## 拦截其他玩家凭空生成的物品。" }, comments);
        }

        [Fact]
        public void FindingsShowChinesePhrasesItemAndStatusNames()
        {
            Host.Load();
            bool ignorePoison = ChinesePlugin.IgnorePoisonStatusLock.Value;
            try
            {
                // Turned off so that poison is expected too, giving one finding for each status;
                // the saved value is put back afterwards.
                ChinesePlugin.IgnorePoisonStatusLock.Value = false;
                var character = Host.Join("Mei");
                var mei = Host.OwnerOf(character);
                // The action is passed in English, and the feed line must show it translated.
                Host.Sentinel.Report.Add(mei, Kind.Recovered, Category.Cheats, "took the host from Bob, taken back", "");
                Assert.Contains("[哨兵] Mei 从Bob手中夺走了房主，已夺回", Host.Feed);
                Host.Sentinel.Status.Consumed(character, GameWorld.Prefab("Mushroom"));
                Host.Wait(3);
                Host.Sentinel.Status.Tick();
                var actions = Host.Sentinel.Report.Findings.Where(finding => finding.Name == "Mei").Select(finding => finding.Action).ToList();
                Assert.Contains("吃了 '蘑菇'，但 中毒 始终没有变化", actions);
                Assert.Contains("吃了 '蘑菇'，但 饥饿 始终没有变化", actions);
                Assert.Contains("[哨兵] Mei 吃了 '蘑菇'，但 中毒 始终没有变化", Host.Feed);
                Assert.Contains(FontFallbackSwapper.instance.simplifiedChineseFont, GameWorld.Feed.text.font.fallbackFontAssetTable);
            }
            finally
            {
                ChinesePlugin.IgnorePoisonStatusLock.Value = ignorePoison;
            }
        }

        [Fact]
        public void ExportedReportIsChineseWithoutTags()
        {
            Host.Load();
            var kai = Host.OwnerOf(Host.Join("Kai"));
            Host.Sentinel.Report.Add(kai, Kind.Blocked, Category.Items, "spawned something", "removed");
            string report = File.ReadAllText(Host.Sentinel.Report.Export());
            Assert.StartsWith("哨兵报告", report);
            // Kind and category are translated while the free action and status text stay as
            // given. No line may start with two English words after the time, and no '<' may
            // appear, so tags are stripped.
            Assert.Matches("(?m)^\\[[0-9:]+\\] 拦截 物品 Kai spawned something removed$", report);
            Assert.DoesNotMatch("(?m)^\\[[0-9:]+\\] [A-Za-z]+ [A-Za-z]+ ", report);
            Assert.DoesNotContain("<", report);
        }
    }
}
