/*
 * Checks the plugin's exceptions for game calls the sentinel would otherwise treat as cheating:
 * zombie bites, master inventory syncs, checkpoint item restores and spore effects. It also checks
 * the host's cheat-spawn switch and which statuses eaten food is expected to change. Host.Rpc
 * returns whether a call was let through and Host.Findings counts findings, so each test checks
 * that an allowed call adds none and a refused one adds exactly one. Tests that change the master
 * client or a switch put it back in finally.
 */
using System.Linq;
using PeakSentinel.Chinese;
using Photon.Pun;
using Xunit;

namespace Tests
{
    public class CompatTests
    {
        [Fact]
        public void ZombieBiteIsAcceptedOnlyFromAZombie()
        {
            Host.Load();
            Character victim = Host.Join("BiteVictim"), zombie = Host.Join("Zombie"), human = Host.Join("Biter");
            zombie.isZombie = true;
            int before = Host.Findings;
            // Only a sender whose character is flagged as a zombie may zombify; the same call from
            // an ordinary player is refused and recorded.
            Assert.True(Host.Rpc(Host.OwnerOf(zombie), "RPCA_Zombify", victim.photonView.ViewID));
            Assert.Equal(before, Host.Findings);
            Assert.Contains("[僵尸咬人兼容] 放行僵尸玩家的咬人：Zombie", Host.Log);
            Assert.False(Host.Rpc(Host.OwnerOf(human), "RPCA_Zombify", victim.photonView.ViewID));
            Assert.Equal(before + 1, Host.Findings);
        }

        [Fact]
        public void SpawnFromNothingIsRemovedOnlyWhileTheHostSwitchIsOn()
        {
            Host.Load();
            var creator = Host.OwnerOf(Host.Join("Spawner"));
            var block = Host.Sentinel.Settings.Protection.BlockCheatSpawns;
            bool was = block.Value;
            try
            {
                block.Value = false;
                Item kept = GameWorld.SpawnItem("Lantern", creator);
                Host.Sentinel.Router.Instantiated(creator, kept.gameObject);
                // Unity's == makes a destroyed item equal to null, which tells a kept item from a
                // removed one.
                Assert.True(kept != null);
                block.Value = true;
                Item removed = GameWorld.SpawnItem("Lantern", creator);
                Host.Sentinel.Router.Instantiated(creator, removed.gameObject);
                Assert.True(removed == null);
            }
            finally
            {
                block.Value = was;
            }
        }

        [Fact]
        public void InventorySyncFromTheMasterClientIsLetThrough()
        {
            Host.Load();
            var master = Host.OwnerOf(Host.Join("SyncMaster"));
            var other = Host.OwnerOf(Host.Join("SyncOther"));
            int view = Character.localCharacter.photonView.ViewID;
            // Whether a sync is accepted depends on who PhotonNetwork.MasterClient is, so another
            // player is made master here and the local player is restored afterwards.
            PhotonNetwork.MasterClient = master;
            try
            {
                int before = Host.Findings;
                Assert.True(Host.Rpc(master, "SyncInventoryRPC", view));
                Assert.Equal(before, Host.Findings);
                Assert.False(Host.Rpc(other, "SyncInventoryRPC", view));
                Assert.Equal(before + 1, Host.Findings);
            }
            finally
            {
                PhotonNetwork.MasterClient = PhotonNetwork.LocalPlayer;
            }
        }

        [Fact]
        public void CheckpointRestoreLetsThroughTheSnapshotOnly()
        {
            Host.Load();
            var master = Host.OwnerOf(Host.Join("FlagMaster"));
            Character local = Character.localCharacter;
            Player player = local.player;
            int view = local.photonView.ViewID;
            var fix = ChinesePlugin.FixCheckpointRestore;
            bool was = fix.Value;
            // pickup has the master accept an item into a slot of the local character; regain
            // records the local client sending RegainItems, which takes the snapshot.
            System.Func<byte, bool> pickup = slot => Host.Rpc(master, "OnPickupAccepted", view, slot);
            System.Action regain = () => Host.Sentinel.Router.NoteOutgoing("RegainItems");
            PhotonNetwork.MasterClient = master;
            try
            {
                Host.Wait(3);
                player.itemSlots[0].prefab = player.itemSlots[1].prefab = GameWorld.Prefab("Apple");
                player.tempFullSlot.prefab = GameWorld.Prefab("Compass");
                local.refs.items.droppedItems.Add(GameWorld.SpawnItem("Piton", PhotonNetwork.LocalPlayer).GetComponent<PhotonView>());
                // The snapshot taken here holds two apples, the compass in the temporary slot and
                // the dropped piton.
                regain();
                PhotonNetwork.MasterClient = PhotonNetwork.LocalPlayer;
                // Pickups pass only when sent by the master; the same sender is refused while the
                // local player is master.
                Assert.False(pickup(0));
                PhotonNetwork.MasterClient = master;
                // Each snapshot item allows one pickup: two apples pass and a third is refused.
                // The item judged is what the named slot holds at the time, so a lantern in slot 2
                // is refused and a piton there passes.
                Assert.True(pickup(0));
                Assert.True(pickup(0));
                Assert.False(pickup(0));
                Assert.True(pickup(Player.TempSlotID));
                player.itemSlots[2].prefab = GameWorld.Prefab("Lantern");
                Assert.False(pickup(2));
                player.itemSlots[2].prefab = GameWorld.Prefab("Piton");
                Assert.True(pickup(2));

                // An empty snapshot: a batch of up to 8, ended early by a 3 s gap.
                player.itemSlots[1].prefab = player.itemSlots[2].prefab = player.tempFullSlot.prefab = null;
                local.refs.items.droppedItems.Clear();
                player.itemSlots[0].prefab = null;
                regain();
                player.itemSlots[0].prefab = GameWorld.Prefab("Apple");
                // With nothing in the snapshot, eight pickups pass and the ninth is refused.
                for (int i = 0; i < 8; i++) Assert.True(pickup(0));
                Assert.False(pickup(0));
                player.itemSlots[0].prefab = null;
                regain();
                player.itemSlots[0].prefab = GameWorld.Prefab("Apple");
                Assert.True(pickup(0));
                // A new empty snapshot allows one pickup; then a gap of more than 3 s ends its
                // batch.
                Host.Wait(3.5f);
                Assert.False(pickup(0));

                // Switched off: no snapshot is taken, and a taken one is not used.
                fix.Value = false;
                regain();
                fix.Value = true;
                // Nothing was taken while the switch was off, and the empty batch had already
                // ended, so this pickup is refused.
                Assert.False(pickup(0));
                regain();
                fix.Value = false;
                // The snapshot holding the apple in slot 0 is ignored while the switch is off and
                // used once it is back on.
                Assert.False(pickup(0));
                fix.Value = true;
                Assert.True(pickup(0));
            }
            finally
            {
                fix.Value = was;
                PhotonNetwork.MasterClient = PhotonNetwork.LocalPlayer;
                // Emptying the slots and dropped items keeps this test's items out of later tests.
                foreach (ItemSlot slot in player.itemSlots) slot.prefab = null;
                player.tempFullSlot.prefab = null;
                local.refs.items.droppedItems.Clear();
            }
        }

        [Fact]
        public void SporeVfxFromAClientIsAcceptedAndOtherResourcesAreNot()
        {
            Host.Load();
            Character eater = Host.Join("SporeEater");
            int before = Host.Findings;
            Assert.True(Host.Rpc(Host.OwnerOf(eater), "RPC_SpawnResourceAtPosition", eater.photonView.ViewID, "VFX_SporeExploExploEdibleSpawn"));
            Assert.True(Host.Rpc(Host.OwnerOf(eater), "RPC_SpawnResourceAtPosition", eater.photonView.ViewID, "VFX_SporeExploExploEdibleSpawn_NoKnockback"));
            // Only these two exact effect names pass; the "_Big" variant is refused, so a name has
            // to match in full.
            Assert.Equal(before, Host.Findings);
            Assert.False(Host.Rpc(Host.OwnerOf(eater), "RPC_SpawnResourceAtPosition", eater.photonView.ViewID, "VFX_SporeExploExploEdibleSpawn_Big"));
            Assert.Equal(before + 1, Host.Findings);
        }

        [Fact]
        public void PoisonIsNotExpectedButTheItemsOtherStatusIs()
        {
            Host.Load();
            Character eater = Host.Join("MushroomEater");
            Host.Sentinel.Status.Consumed(eater, GameWorld.Prefab("Mushroom"));
            Host.Wait(3);
            Host.Sentinel.Status.Tick();
            var mine = Host.Sentinel.Report.Findings.Where(finding => finding.Name == "MushroomEater").ToList();
            // A mushroom brings only one finding, for hunger: with IgnorePoisonStatusLock as
            // loaded, poison isn't expected. ChineseTests turns that setting off to get a poison
            // finding too. The pattern accepts either language.
            Assert.Single(mine);
            Assert.Matches("Hunger|饥饿", mine[0].Action);
        }
    }
}
