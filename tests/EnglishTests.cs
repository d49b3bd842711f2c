/*
 * Checks that loading with "en" keeps window labels, font fallbacks, host config descriptions,
 * feed lines, log rows and the exported report in English, by building pages directly on a fresh
 * SentinelUi and reading their TMP_Text labels and the Host outputs.
 */
using System.IO;
using System.Linq;
using PeakSentinel.Reporting;
using PeakSentinel.Ui;
using PeakSentinel.Ui.Pages;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The only class that loads English; it runs before any Chinese load.
    [Collection("English")]
    public class EnglishTests
    {
        [Fact]
        public void EnglishLeavesWindowAndHostConfigUntranslated()
        {
            Host.Load("en");
            var ui = new SentinelUi();
            var page = new GameObject("Page", typeof(RectTransform)).transform;
            new ItemsPage(new PageContext(ui, new SettingsBinder(ui), Host.Sentinel.Report), page, Host.Sentinel.Settings.Protection);
            // Inactive children are included, so labels on hidden rows are counted too.
            var labels = page.GetComponentsInChildren<TMP_Text>(true).Select(label => label.text).ToList();
            Assert.Contains("Item protection", labels);
            Assert.Contains("Block cheat item spawns", labels);
            // The simplified Chinese font must not be added to the UI font's fallback table when
            // English is loaded.
            Assert.DoesNotContain(FontFallbackSwapper.instance.simplifiedChineseFont, ui.Font.fallbackFontAssetTable);
            string config = Host.HostConfigText;
            Assert.Contains("## Detect kills, pushes and curses that players cast on other players.", config);
            Assert.DoesNotContain("检测", config);
        }

        [Fact]
        public void EnglishLeavesFindingsFeedAndReportUntranslated()
        {
            Host.Load("en");
            var character = Host.Join("Eve");
            var eve = Host.OwnerOf(character);
            Host.Sentinel.Report.Add(eve, Kind.Recovered, Category.Cheats, "took the host from Bob, taken back", "");
            // The mushroom is marked as eaten, three seconds pass, and then Tick runs the status
            // check that yields the Hunger line asserted below.
            Host.Sentinel.Status.Consumed(character, GameWorld.Prefab("Mushroom"));
            Host.Wait(3);
            Host.Sentinel.Status.Tick();
            Assert.Contains("[Sentinel] Eve took the host from Bob, taken back", Host.Feed);
            Assert.Contains("[Sentinel] Eve ate 'Mushroom' but Hunger never changed", Host.Feed);
            var ui = new SentinelUi();
            var page = new GameObject("Page", typeof(RectTransform)).transform;
            new LogPage(new PageContext(ui, new SettingsBinder(ui), Host.Sentinel.Report), page).Refresh();
            // A log row starts with a bracketed stamp, then the kind and category words, then the
            // name and action.
            Assert.Matches(@"^\[[^\]]+\] Recovered Cheats Eve took the host", page.GetComponentsInChildren<TMP_Text>(true).Last(label => label.text.Contains("Eve took")).text);
            string report = File.ReadAllText(Host.Sentinel.Report.Export());
            Assert.StartsWith("Sentinel report", report);
            // The export wraps the player name in noparse tags, so tags inside a name are shown as
            // text in the report.
            Assert.Contains("Recovered Cheats <noparse>Eve</noparse> took the host from Bob, taken back", report);
        }
    }
}
