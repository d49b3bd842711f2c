/*
 * Drives the plugin's item blacklist through the host's window and network hooks. UI tests open
 * the Items page, press the blacklist row's button and work the overlay it lays on the window's
 * canvas. Other tests check that the blacklist file survives Host.Reload, and that blacklisted
 * spawns are refused while the blacklist is on. ItemBlacklist, ChinesePlugin.ItemBlacklistEnabled
 * and the protection settings are shared by all tests, so each finally block closes the overlay
 * and resets what its test changed.
 */
using System.IO;
using System.Linq;
using BepInEx;
using PeakSentinel.Chinese;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class BlacklistTests
    {
        private static string FilePath
        {
            get { return Path.Combine(Paths.ConfigPath, "PeakSentinelEnhanceChinese.blacklist.txt"); }
        }

        private static Transform Page()
        {
            // Open builds the window on its first call; index 1 is the Items tab in
            // SentinelWindow.Tabs.
            Host.Sentinel.Window.Open();
            return Host.Sentinel.Window.Page(1);
        }

        private static Button Labeled(Transform root, string text)
        {
            // Matches a button by the exact text of its first label, inactive ones included; First
            // throws when no button matches.
            return root.GetComponentsInChildren<Button>(true).First(button => button.GetComponentInChildren<TMP_Text>(true).text == text);
        }

        // The player presses the row's button; the overlay lies over the window's canvas.
        private static Transform OpenOverlay()
        {
            Transform page = Page();
            Labeled(page, "自选黑名单物品拦截").onClick.Invoke();
            // Cast walks only the canvas's direct children, and Single needs exactly one overlay
            // there, so an overlay left open by an earlier test would make this throw.
            return page.GetComponentInParent<Canvas>().transform.Cast<Transform>().Single(child => child.name == "PeakSentinelBlacklistOverlay");
        }

        private static BlacklistTileInteraction Tile(Transform overlay, string name)
        {
            // Inactive tiles count here, so a tile that a filter hides is still found.
            return overlay.GetComponentsInChildren<BlacklistTileInteraction>(true).Single(tile => tile.GetComponentInChildren<TMP_Text>(true).text == name);
        }

        private static string Shown(Transform overlay)
        {
            // Only active tiles count, so this lists what the filters leave visible, in hierarchy
            // order.
            return string.Join(",", overlay.GetComponentsInChildren<BlacklistTileInteraction>().Select(tile => tile.GetComponentInChildren<TMP_Text>().text));
        }

        private static void Close(Transform overlay)
        {
            Labeled(overlay, "关闭").onClick.Invoke();
        }

        [Fact]
        public void RowWithSwitchButtonAndNoticeStandsAfterTheCheatSpawnRow()
        {
            Host.Load();
            Transform page = Page();
            // A switch's label sits inside its toggle row, so this finds the row of the
            // cheat-spawn setting.
            Transform cheatRow = page.GetComponentsInChildren<TMP_Text>(true).Single(text => text.text == "拦截作弊物品刷出").transform.parent;
            Transform row = Labeled(page, "自选黑名单物品拦截").transform.parent;
            // The new row must hang directly on the page, after the cheat-spawn row, with its
            // switch first and its notice third.
            Assert.Same(page, row.parent);
            Assert.True(row.GetSiblingIndex() > cheatRow.GetSiblingIndex());
            Assert.Equal("开启物品黑名单拦截", row.GetChild(0).GetComponent<Toggle>().GetComponentInChildren<TMP_Text>(true).text);
            Assert.Equal("不勾选作弊物品拦截刷出只拦截黑名单物品", row.GetChild(2).GetComponent<TMP_Text>().text);
        }

        [Fact]
        public void ButtonOpensAnOverlayWithATilePerItem()
        {
            Host.Load();
            Transform overlay = OpenOverlay();
            try
            {
                Assert.Equal(ItemDatabase.Instance.itemLookup.Count, overlay.GetComponentsInChildren<BlacklistTileInteraction>().Length);
                Assert.NotNull(Tile(overlay, "半个椰子"));
                // A click on the panel reaches the overlay too, and must not close it.
                var background = overlay.GetComponent<BlacklistOverlay>();
                // rawPointerPress is the object actually pressed; a press on the panel inside the
                // overlay must leave the overlay open.
                background.OnPointerClick(new PointerEventData(null) { rawPointerPress = overlay.Find("Panel").gameObject });
                Assert.False(overlay == null);
                // A press on the overlay's own background closes it; Unity's == makes a destroyed
                // Transform compare equal to null.
                background.OnPointerClick(new PointerEventData(null) { rawPointerPress = overlay.gameObject });
                Assert.True(overlay == null);
            }
            finally
            {
                // Skipped when the background click has already closed the overlay.
                if (overlay != null) Close(overlay);
            }
        }

        [Fact]
        public void ClickOnATileBlacklistsItAndTheBlacklistFilterShowsIt()
        {
            Host.Load();
            Transform overlay = OpenOverlay();
            try
            {
                BlacklistTileInteraction tile = Tile(overlay, "岩钉");
                // One click marks the tile with its Outline and writes the item's key as a line of
                // the file.
                tile.GetComponent<Button>().onClick.Invoke();
                Assert.True(tile.GetComponent<Outline>().enabled);
                Assert.Contains("Piton", File.ReadAllLines(FilePath));
                // The blacklist filter must show this tile alone, which holds only while the other
                // tests remove the keys they add.
                Labeled(overlay, "黑名单").onClick.Invoke();
                Assert.Equal("岩钉", Shown(overlay));
            }
            finally
            {
                Close(overlay);
                ItemBlacklist.Set("Piton", false);
            }
        }

        [Fact]
        public void CategoryButtonsAndSearchFilterTheTiles()
        {
            Host.Load();
            Transform overlay = OpenOverlay();
            try
            {
                Labeled(overlay, "装备").onClick.Invoke();
                Assert.Equal("灯笼,指南针", Shown(overlay));
                Labeled(overlay, "其他").onClick.Invoke();
                Assert.Equal("指南书,指南书页,蜱虫", Shown(overlay));
                var search = overlay.GetComponentInChildren<TMP_InputField>();
                // Setting text raises the field's value-changed event, which refilters the tiles
                // at once.
                search.text = "指南";
                Assert.Equal("指南书,指南书页", Shown(overlay));
                // Switching to all keeps the search, so "指南" now also finds "指南针" from outside the
                // "其他" category.
                Labeled(overlay, "全部").onClick.Invoke();
                Assert.Equal("指南针,指南书,指南书页", Shown(overlay));
                // Spaces around the query don't stop a match, and a tile can match a query that
                // its shown name doesn't contain.
                search.text = " rope ";
                Assert.Equal("绳索卷", Shown(overlay));
            }
            finally
            {
                Close(overlay);
            }
        }

        [Fact]
        public void MultiSelectStrokeBlacklistsEveryTileItCrosses()
        {
            Host.Load();
            Transform overlay = OpenOverlay();
            try
            {
                var tiles = new[] { "苹果", "蘑菇", "椰子", "绷带" }.Select(name => Tile(overlay, name)).ToArray();
                // The stroke comes after a right click: the left press on the first tile starts
                // it, each tile entered joins it, and the release on the third tile ends it.
                // Entering the fourth tile afterwards adds nothing.
                tiles[0].OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Right });
                tiles[0].OnPointerDown(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
                tiles[1].OnPointerEnter(new PointerEventData(null));
                tiles[2].OnPointerEnter(new PointerEventData(null));
                tiles[2].OnPointerUp(new PointerEventData(null));
                tiles[3].OnPointerEnter(new PointerEventData(null));
                Assert.True(ItemBlacklist.Contains("Apple") && ItemBlacklist.Contains("Mushroom") && ItemBlacklist.Contains("Coconut"));
                Assert.False(ItemBlacklist.Contains("Bandages"));
            }
            finally
            {
                Close(overlay);
                foreach (string key in new[] { "Apple", "Mushroom", "Coconut", "Bandages" }) ItemBlacklist.Set(key, false);
            }
        }

        [Fact]
        public void FileWrittenByOneRunIsReadByTheNext()
        {
            Host.Load();
            try
            {
                ItemBlacklist.Set("Antidote", true);
                // Set has already written Antidote to the file. The appended text adds a blank
                // line and a name padded with spaces and "(Clone)", which loading must read as
                // Compass.
                File.AppendAllText(FilePath, "\n  Compass(Clone)  \n");
                Host.Reload();
                Assert.True(ItemBlacklist.Contains("Antidote"));
                Assert.True(ItemBlacklist.Contains("Compass"));
            }
            finally
            {
                ItemBlacklist.Set("Antidote", false);
                ItemBlacklist.Set("Compass", false);
            }
        }

        [Fact]
        public void BlacklistedItemSpawnedIntoAHandIsRefusedUnlessTheBlacklistIsOff()
        {
            Host.Load();
            var giver = Host.Join("HandGiver");
            try
            {
                ItemBlacklist.Set("CursedSkull", true);
                // Host.Rpc returns whether the call was let through; false means the in-hand spawn
                // was refused and reported to the feed.
                Assert.False(Host.Rpc(Host.OwnerOf(giver), "RPC_SpawnItemInHandMaster", giver.photonView.ViewID, "CursedSkull"));
                Assert.Contains("<color=#FF6060>[哨兵] HandGiver 自选黑名单：诅咒头骨（直接塞入手中）", Host.Feed);
                ChinesePlugin.ItemBlacklistEnabled.Value = false;
                Assert.True(Host.Rpc(Host.OwnerOf(giver), "RPC_SpawnItemInHandMaster", giver.photonView.ViewID, "CursedSkull"));
            }
            finally
            {
                ChinesePlugin.ItemBlacklistEnabled.Value = true;
                ItemBlacklist.Set("CursedSkull", false);
            }
        }

        [Fact]
        public void BlacklistedItemSpawnedFromNothingIsRemovedUnlessTheBlacklistIsOff()
        {
            Host.Load();
            var creator = Host.OwnerOf(Host.Join("Conjurer"));
            var block = Host.Sentinel.Settings.Protection.BlockCheatSpawns;
            try
            {
                // The cheat-spawn switch is off, so only the blacklist can remove the box.
                block.Value = false;
                ItemBlacklist.Set("PandorasBox", true);
                GameObject box = GameWorld.SpawnItem("PandorasBox", creator).gameObject;
                Host.Sentinel.Router.Instantiated(creator, box);
                Assert.True(box == null);
                Assert.Equal(PeakSentinel.Reporting.Kind.Blocked, Host.Sentinel.Report.Findings.Last().Kind);
                // With the blacklist off as well, the new box must stay.
                ChinesePlugin.ItemBlacklistEnabled.Value = false;
                box = GameWorld.SpawnItem("PandorasBox", creator).gameObject;
                Host.Sentinel.Router.Instantiated(creator, box);
                Assert.False(box == null);
            }
            finally
            {
                block.Value = true;
                ChinesePlugin.ItemBlacklistEnabled.Value = true;
                ItemBlacklist.Set("PandorasBox", false);
            }
        }
    }
}
