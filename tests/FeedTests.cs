/*
 * Tests how the Chinese plugin shapes the in-game feed and player names. Sentinel lines tagged
 * [哨兵] are capped at MaxNotifications and merge when repeated, visibility switches and font size
 * reshape lines already shown, and colored names keep their rich text in the window and give a
 * single notice. Each test that changes a ChinesePlugin setting saves it first and restores it in
 * finally, so later tests start from the saved values.
 */
using System.Linq;
using System.Text.RegularExpressions;
using PeakSentinel.Chinese;
using PeakSentinel.Reporting;
using TMPro;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class FeedTests
    {
        /// <summary>
        /// Splits the whole feed text into lines and keeps, in feed order, only those containing
        /// part; the tests compare these arrays exactly.
        /// </summary>
        private static string[] FeedLines(string part)
        {
            return Host.Feed.Split('\n').Where(line => line.Contains(part)).ToArray();
        }

        [Fact]
        public void FeedKeepsTheNewestSentinelLinesAndLeavesGameLines()
        {
            Host.Load();
            int max = ChinesePlugin.MaxNotifications.Value;
            try
            {
                ChinesePlugin.MaxNotifications.Value = 3;
                var ana = Host.OwnerOf(Host.Join("Ana"));
                GameWorld.Feed.AddMessage("Ana joined");
                // Five findings with a cap of 3 drop tricks 1 and 2 and keep 3, 4 and 5 in order,
                // while the game's own "Ana joined" line is left alone.
                for (int i = 1; i <= 5; i++) Host.Sentinel.Report.Add(ana, Kind.Cheat, Category.Cheats, "tried trick " + i, "");
                Assert.Contains("Ana joined", Host.Feed.Split('\n'));
                Assert.Equal(new[] { 3, 4, 5 }.Select(i => "<color=#FF6060>[哨兵] Ana tried trick " + i + "</color>"), FeedLines("[哨兵]"));
            }
            finally
            {
                ChinesePlugin.MaxNotifications.Value = max;
            }
        }

        [Fact]
        public void RepeatsWithin30SecondsMergeIntoOneCountedLine()
        {
            Host.Load();
            var ben = Host.OwnerOf(Host.Join("Ben"));
            const string line = "<color=#FF6060>[哨兵] Ben spammed</color>";
            // Three identical findings 10 s apart each fall within 30 s of the one before, so they
            // collapse into one line with the suffix "  ×3".
            for (int i = 0; i < 3; i++)
            {
                Host.Sentinel.Report.Add(ben, Kind.Cheat, Category.Cheats, "spammed", "");
                Host.Wait(10);
            }
            Assert.Equal(new[] { line + "  ×3" }, FeedLines("Ben spammed"));
            // After 31 s the next repeat is outside the window and starts a new plain line after
            // the merged one.
            Host.Wait(31);
            Host.Sentinel.Report.Add(ben, Kind.Cheat, Category.Cheats, "spammed", "");
            Assert.Equal(new[] { line + "  ×3", line }, FeedLines("Ben spammed"));
        }

        [Fact]
        public void NoticesWaitForShowNoticeAndShowCheatOffHidesRedLines()
        {
            Host.Load();
            bool notice = ChinesePlugin.ShowNotice.Value, cheat = ChinesePlugin.ShowCheat.Value;
            try
            {
                // With ShowNotice off the notice is hidden, yet it appears as soon as the setting
                // is turned on, so hidden lines are kept and redrawn rather than dropped.
                ChinesePlugin.ShowNotice.Value = false;
                ChinesePlugin.ShowCheat.Value = true;
                var cy = Host.OwnerOf(Host.Join("Cy"));
                Host.Sentinel.Report.Add(cy, Kind.Cheat, Category.Cheats, "cheated once", "");
                Host.Sentinel.Report.Add(cy, Kind.Notice, Category.Other, "has a note", "");
                Assert.Contains("Cy cheated once", Host.Feed);
                Assert.DoesNotContain("Cy has a note", Host.Feed);
                ChinesePlugin.ShowNotice.Value = true;
                Assert.Contains("Cy has a note", Host.Feed);
                // Turning ShowCheat off removes the red line that is already shown and leaves the
                // notice in place.
                ChinesePlugin.ShowCheat.Value = false;
                Assert.DoesNotContain("Cy cheated once", Host.Feed);
                Assert.Contains("Cy has a note", Host.Feed);
            }
            finally
            {
                ChinesePlugin.ShowNotice.Value = notice;
                ChinesePlugin.ShowCheat.Value = cheat;
            }
        }

        [Fact]
        public void NotificationsOffKeepsSentinelLinesOutAndSettingsReshapeTheFeedAtOnce()
        {
            Host.Load();
            bool on = ChinesePlugin.Notifications.Value;
            int size = ChinesePlugin.FontSize.Value;
            try
            {
                var dee = Host.OwnerOf(Host.Join("Dee"));
                GameWorld.Feed.AddMessage("Dee joined");
                Host.Sentinel.Report.Add(dee, Kind.Cheat, Category.Cheats, "cheated before", "");
                // With Notifications off, existing Sentinel lines vanish and new findings are not
                // held back: when it is turned back on only "cheated before" returns.
                ChinesePlugin.Notifications.Value = false;
                Assert.DoesNotContain("[哨兵]", Host.Feed);
                Host.Sentinel.Report.Add(dee, Kind.Cheat, Category.Cheats, "cheated while off", "");
                Assert.DoesNotContain("[哨兵]", Host.Feed);
                ChinesePlugin.Notifications.Value = true;
                Assert.Contains("Dee cheated before", Host.Feed);
                Assert.DoesNotContain("cheated while off", Host.Feed);
                // A FontSize change at once wraps every Sentinel line in size tags, while game
                // lines such as "Dee joined" stay unwrapped.
                ChinesePlugin.FontSize.Value = 20;
                Assert.Contains("Dee joined", Host.Feed.Split('\n'));
                Assert.Contains("<size=20><color=#FF6060>[哨兵] Dee cheated before</color></size>", FeedLines("[哨兵]"));
                Assert.All(FeedLines("[哨兵]"), line => Assert.Matches("^<size=20>.*</size>$", line));
            }
            finally
            {
                ChinesePlugin.FontSize.Value = size;
                ChinesePlugin.Notifications.Value = on;
            }
        }

        [Fact]
        public void ColoredNameShowsRedInPlayerListProfileAndLog()
        {
            Host.Load();
            const string red = "<color=#FF0000>Rosso</color>";
            // Page 2 is the player list and page 3 the log, as the assertions below read them.
            Host.Sentinel.Names.Check(Host.OwnerOf(Host.Join(red)));
            Host.Sentinel.Window.Open();
            var players = Host.Sentinel.Window.Page(2);
            TMP_Text row = players.GetComponentsInChildren<TMP_Text>(true).Single(label => label.text.Contains("Rosso"));
            Assert.Equal(red, row.text);
            // richText must be on so the color tag renders instead of showing as literal text.
            Assert.True(row.richText);
            // Clicking the row opens the profile, which adds a second label holding the same raw
            // name.
            row.GetComponentInParent<Button>().onClick.Invoke();
            Assert.Equal(new[] { red, red }, players.GetComponentsInChildren<TMP_Text>(true).Where(label => label.text.Contains("Rosso")).Select(label => label.text));
            string log = Host.Sentinel.Window.Page(3).GetComponentsInChildren<TMP_Text>(true).Last(label => label.text.Contains("Rosso")).text;
            Assert.Matches(@"^\[[^\]]+\] 提示 其他 " + Regex.Escape(red) + " 检测到彩色名字", log);
            // Unlike the English export, the log row has no noparse wrapper around the name.
            Assert.DoesNotContain("noparse", log);
        }

        [Fact]
        public void ColoredNameGetsOneNoticeAndRecolouringIsNoRename()
        {
            Host.Load();
            var report = Host.Sentinel.Report;
            var player = Host.OwnerOf(Host.Join("<color=#00FF00>Verde</color>"));
            int before = report.Findings.Count;
            // Two checks of the same name and a later change of color give only one notice: the
            // colored-name notice is not repeated, and recoloring is not a rename.
            Host.Sentinel.Names.Check(player);
            Host.Sentinel.Names.Check(player);
            player.NickName = "<color=#0000FF>Verde</color>";
            Host.Sentinel.Names.Check(player);
            var notice = Assert.Single(report.Findings.Skip(before));
            Assert.Equal(Kind.Notice, notice.Kind);
            Assert.StartsWith("检测到彩色名字", notice.Action);
            // Changing the visible text from Verde to Blu counts as a rename, and the Action
            // quotes the previous full nickname with its tags.
            player.NickName = "<color=#0000FF>Blu</color>";
            Host.Sentinel.Names.Check(player);
            Assert.Equal("改了名，原名 <color=#0000FF>Verde</color>", report.Findings.Last().Action);
            // A new player named "blu" matches the tagged "Blu" despite the case and the color,
            // and the Result names the copied player with the tags kept.
            Host.Sentinel.Names.Check(Host.OwnerOf(Host.Join("blu")));
            Assert.Equal("冒用 <color=#0000FF>Blu</color> 的名义", report.Findings.Last().Result);
        }
    }
}
