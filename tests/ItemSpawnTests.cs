/*
 * Tests the spawn check on InstantiateAndGrabRPC. A spawn needs a source item removed from the
 * sender's slot a short time before, matching the requested output and aimed at the sender's own
 * view. Otherwise it is refused with a red feed line, or passed as suspicious when the source or
 * the item can't be confirmed. Remove sets slot 0's prefab and sends RPCRemoveItemFromSlot to
 * imitate a removal, and Grab sends the spawn for the sender or for a given target.
 */
using System.Linq;
using PeakSentinel.Chinese;
using Photon.Realtime;
using Xunit;

namespace Tests
{
    public class ItemSpawnTests
    {
        private static bool Grab(Character sender, string item, Character target = null)
        {
            // The target defaults to the sender's own view; passing another character exercises
            // the wrong-target rule.
            return Host.Rpc(Host.OwnerOf(sender), "InstantiateAndGrabRPC", sender.photonView.ViewID, item, (target ?? sender).photonView);
        }

        // The sender takes the item out of its slot 0, as eating or cooking it does.
        private static void Remove(Character sender, string item)
        {
            // The prefab is set first, so the removal RPC sees which item left the slot.
            sender.player.itemSlots[0].prefab = GameWorld.Prefab(item);
            Host.Rpc(Host.OwnerOf(sender), "RPCRemoveItemFromSlot", sender.photonView.ViewID, (byte)0);
        }

        [Fact]
        public void SpawnFromNothingIsRefusedWithARedLine()
        {
            Host.Load();
            var mallory = Host.Join("Mallory");
            int findings = Host.Sentinel.Report.Findings.Count;
            // Nothing was removed beforehand, so the spawn has no source.
            Assert.False(Grab(mallory, "Lantern"));
            Assert.Equal(findings + 1, Host.Sentinel.Report.Findings.Count);
            Assert.Contains("<color=#FF6060>[哨兵] Mallory 用 InstantiateAndGrabRPC 凭空生成“灯笼”（没有消耗源物品）", Host.Feed);
        }

        [Fact]
        public void TrustedPlayerSpawnPassesWithANotice()
        {
            Host.Load();
            var trent = Host.Join("Trent");
            // Trent is trusted here and distrusted in finally, so other tests never see him
            // trusted.
            Host.Sentinel.Report.Trust.Trust(Host.OwnerOf(trent));
            bool shown = ChinesePlugin.ShowNotice.Value;
            try
            {
                ChinesePlugin.ShowNotice.Value = true;
                // Trust lets the sourceless spawn through, and the notice line shows only because
                // ShowNotice is on.
                Assert.True(Host.Rpc(Host.OwnerOf(trent), "InstantiateAndGrabRPC", trent.photonView.ViewID, "Lantern", trent.photonView.ViewID));
                Assert.Contains("[哨兵] Trent 白名单放行：用 InstantiateAndGrabRPC 凭空生成“灯笼”", Host.Feed);
            }
            finally
            {
                ChinesePlugin.ShowNotice.Value = shown;
                Host.Sentinel.Report.Trust.Distrust(Host.OwnerOf(trent));
            }
        }

        [Fact]
        public void CookingSourceVouchesOnceForItsOutputWithinTenSeconds()
        {
            Host.Load();
            var cook = Host.Join("Cook");
            Remove(cook, "Coconut");
            // After 11 s the removal no longer counts. After 9 s it is inside the 10 s window, and
            // one coconut vouches for only one half, so the second request is refused.
            Host.Wait(11f);
            Assert.False(Grab(cook, "CoconutHalf"));
            Remove(cook, "Coconut");
            Host.Wait(9f);
            Assert.True(Grab(cook, "CoconutHalf"));
            Assert.False(Grab(cook, "CoconutHalf"));
        }

        [Fact]
        public void SourceWithAnotherOutputIsRefusedAndAnUnknownOneSuspected()
        {
            Host.Load();
            var chef = Host.Join("Chef");
            Remove(chef, "Coconut");
            Assert.False(Grab(chef, "Lantern"));
            Assert.Contains("来源与请求不匹配：消耗了“椰子”，请求“灯笼”", Host.Feed);
            // A source with a different known output is refused, but Apple lets Lantern through as
            // unverifiable, shown as an orange line.
            Remove(chef, "Apple");
            Assert.True(Grab(chef, "Lantern"));
            Assert.Contains("<color=#FFA040>[哨兵] Chef 来源无法验证：消耗了“苹果”，请求“灯笼”", Host.Feed);
        }

        [Fact]
        public void GuidebookPageAndBugfixAreOnlySuspicious()
        {
            Host.Load();
            var reader = Host.Join("Reader");
            Assert.True(Grab(reader, "GuidebookPage"));
            Assert.Contains("<color=#FFA040>[哨兵] Reader 无法确认来源的指南书页面“指南书页”", Host.Feed);
            // Both items pass but are recorded as Suspicious, since their source can't be
            // confirmed.
            Assert.True(Grab(reader, "Bugfix"));
            Assert.Contains("<color=#FFA040>[哨兵] Reader 无法确认来源的 Bugfix 物品“蜱虫”", Host.Feed);
            Assert.Equal(PeakSentinel.Reporting.Kind.Suspicious, Host.Sentinel.Report.Findings.Last().Kind);
        }

        [Fact]
        public void RemovalRightAfterADropIsNoSource()
        {
            Host.Load();
            var dropper = Host.Join("Dropper");
            // A removal right after a drop is not taken as a source; 6 s later a removal counts
            // again.
            Host.Rpc(Host.OwnerOf(dropper), "DropItemFromSlotRPC", dropper.photonView.ViewID, (byte)0);
            Remove(dropper, "Coconut");
            Assert.False(Grab(dropper, "CoconutHalf"));
            Host.Wait(6f);
            Remove(dropper, "Coconut");
            Assert.True(Grab(dropper, "CoconutHalf"));
        }

        [Fact]
        public void SpawnForAnotherPlayersViewIsRefused()
        {
            Host.Load();
            var giver = Host.Join("Giver");
            var taker = Host.Join("Taker");
            Remove(giver, "Coconut");
            Assert.False(Grab(giver, "CoconutHalf", taker));
            Assert.Contains("[哨兵] Giver 把“半个椰子”生成给了别人（目标不是发送者）", Host.Feed);
        }

        [Fact]
        public void WithCheatSpawnBlockingOffOnlyTheBlacklistRefuses()
        {
            Host.Load();
            var loose = Host.Join("Loose");
            var other = Host.Join("Other");
            var block = Host.Sentinel.Settings.Protection.BlockCheatSpawns;
            try
            {
                // With BlockCheatSpawns off, a sourceless spawn and a spawn for another player
                // both pass; only items set on the blacklist with ItemBlacklist.Set are refused.
                block.Value = false;
                Assert.True(Grab(loose, "Lantern"));
                Assert.True(Grab(loose, "Compass", other));
                Remove(loose, "Coconut");
                Assert.True(Grab(loose, "Compass"));
                ItemBlacklist.Set("Lantern", true);
                Assert.False(Grab(loose, "Lantern"));
                Assert.Contains("[哨兵] Loose 自选黑名单：灯笼（没有消耗源物品）", Host.Feed);
            }
            finally
            {
                block.Value = true;
                // Blocking is turned back on and Lantern taken off the blacklist, so later tests
                // see the defaults.
                ItemBlacklist.Set("Lantern", false);
            }
        }
    }
}
