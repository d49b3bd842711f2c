/*
 * Lets a non-host client accept the items a checkpoint restore hands back, which HandGuard would
 * otherwise treat as forced pickups. When HandGuard notes an outgoing RegainItems, StartContext
 * snapshots the local character's dropped items, inventory slots and temporary full slot into
 * Pending as a count per item key. During the window, InspectPrefix handles OnPickupAccepted calls
 * aimed at the local character. For each one, it consumes one count for the item in the targeted
 * slot, forces HandGuard's Inspect to return true and skips its own check. All state is static and
 * shared, and Clear resets it. Calls that don't match fall through to HandGuard.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using PeakSentinel;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace PeakSentinel.Chinese
{
    // 通过 HandGuard 的 NoteOutgoing 与 Inspect 实例方法的 Prefix：发出 RegainItems 时记录物品快照，
    // 之后只放行快照中物品的 OnPickupAccepted，每件只用一次。
    internal static class CheckpointRestoreGuard
    {
        /// <summary>
        /// Maps each KeyOf key to how many restores are still allowed; two copies of one item give
        /// a count of 2, so two matching pickups are let through.
        /// </summary>
        private static readonly Dictionary<string, int> Pending = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// Cached by member name only, so the PropertyInfo resolved from the first instance's type
        /// is reused for every later instance.
        /// </summary>
        private static readonly Dictionary<string, PropertyInfo> Properties = new Dictionary<string, PropertyInfo>(StringComparer.Ordinal);
        /// <summary>
        /// Cached per "Argument"+index key, resolved from the type of the first call object seen.
        /// </summary>
        private static readonly Dictionary<string, MethodInfo> Methods = new Dictionary<string, MethodInfo>(StringComparer.Ordinal);
        private const float ContextSeconds = 30f;
        /// <summary>
        /// In empty-snapshot mode, a gap longer than this between allowed items ends the batch.
        /// </summary>
        private const float EmptyBatchQuietSeconds = 3f;
        /// <summary>
        /// Upper bound on items allowed in one empty-snapshot batch.
        /// </summary>
        private const int EmptyBatchLimit = 8;
        private static ManualLogSource _log;
        private static bool _installed;
        private static bool _active;
        private static bool _emptyBatch;
        private static bool _emptyStarted;
        private static float _until;
        private static float _emptyLast;
        private static int _emptyCount;
        internal static void Apply(Harmony harmony, Assembly mod, ManualLogSource log)
        {
            if (mod == null || harmony == null) return;
            _log = log;
            try
            {
                Type guard = mod.GetType("PeakSentinel.Protection.HandGuard");
                if (guard == null) { log?.LogWarning("检查点恢复：找不到 HandGuard，未接入。"); return; }
                MethodInfo note = guard.GetMethod("NoteOutgoing", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                MethodInfo inspect = guard.GetMethod("Inspect", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (note == null || inspect == null) { log?.LogWarning("检查点恢复：HandGuard 方法缺失，未接入。"); return; }
                harmony.Patch(note, prefix: new HarmonyMethod(typeof(CheckpointRestoreGuard).GetMethod("NotePrefix", BindingFlags.NonPublic | BindingFlags.Static)));
                harmony.Patch(inspect, prefix: new HarmonyMethod(typeof(CheckpointRestoreGuard).GetMethod("InspectPrefix", BindingFlags.NonPublic | BindingFlags.Static)));
                // _installed gates both prefixes, so they do nothing unless both patches were
                // applied.
                _installed = true; log?.LogInfo("检查点恢复：已接入（RegainItems 后按快照放行恢复物品，其余仍由 HandGuard 处理）。");
            }
            catch (Exception exception) { log?.LogWarning("检查点恢复：接入失败：" + exception.Message); }
        }
        /// <summary>
        /// The parameter name must match NoteOutgoing's parameter so Harmony can bind it; any call
        /// other than RegainItems is ignored.
        /// </summary>
        private static void NotePrefix(string method)
        {
            if (!_installed || ChinesePlugin.FixCheckpointRestore == null || !ChinesePlugin.FixCheckpointRestore.Value) return;
            if (!string.Equals(method, "RegainItems", StringComparison.Ordinal)) return;
            try { StartContext(); }
            catch (Exception exception) { _log?.LogWarning("[检查点恢复] 记录快照失败：" + exception.Message); }
        }
        /// <summary>
        /// __0 is Inspect's first argument, bound by position. Setting __result to true and
        /// returning false makes Inspect report acceptance without running its body.
        /// </summary>
        private static bool InspectPrefix(object __0, ref bool __result)
        {
            if (!_installed || ChinesePlugin.FixCheckpointRestore == null || !ChinesePlugin.FixCheckpointRestore.Value) return true;
            // The host never uses this path. Outside an active window, HandGuard decides alone.
            if (!_active || PhotonNetwork.IsMasterClient) return true;
            try
            {
                string method = Get(__0, "Method") as string;
                if (method == null || !string.Equals(method, "OnPickupAccepted", StringComparison.Ordinal)) return true;
                PhotonView target = Get(__0, "View") as PhotonView;
                // The cast-to-object check catches a true null; the second check also catches a
                // destroyed Unity object.
                if ((object)target == null || target == null || !target.IsMine) return true;
                Character character = target.GetComponent<Character>();
                if (character == null || !character.IsLocal) return true;
                // Example: RegainItems at t=100 sets _until to 130, and each allowed item pushes
                // it to 30 seconds after that item; a call after expiry clears the window and
                // falls through.
                if (Time.time > _until) { Clear("超时"); return true; }
                // Argument 0 of the inspected call is taken as the slot index and narrowed to a
                // byte for the slot lookup.
                int slot = Convert.ToInt32(Argument(__0, 0));
                ItemSlot itemSlot = character.player.GetItemSlot((byte)slot);
                string key = KeyOf(itemSlot == null ? null : itemSlot.prefab);
                if (key == null) return true;
                // An empty snapshot allows any item. Example: items allowed at t=0, 1 and 2, then
                // one at t=6, a gap of more than 3 seconds, clears the window. A ninth item also
                // ends it, because the count is already 8.
                if (_emptyBatch)
                {
                    if (_emptyStarted && Time.time - _emptyLast > EmptyBatchQuietSeconds) { Clear("空快照恢复批次结束"); return true; }
                    if (_emptyCount >= EmptyBatchLimit) { Clear("空快照恢复批次达到上限"); return true; }
                    _emptyStarted = true;
                    _emptyLast = Time.time;
                    _emptyCount++; _until = Time.time + ContextSeconds; __result = true;
                    _log?.LogInfo(string.Format("[检查点恢复] 空快照批次放行 物品={0} 计数={1}", NameOf(itemSlot == null ? null : itemSlot.prefab), _emptyCount));
                    return false;
                }
                int count;
                if (Pending.TryGetValue(key, out count) && count > 0)
                {
                    // Example: a count of 2 becomes 1, and a count of 1 removes the key, so
                    // Pending.Count drops only when an item kind is used up.
                    if (count == 1) Pending.Remove(key); else Pending[key] = count - 1;
                    _until = Time.time + ContextSeconds; __result = true;
                    _log?.LogInfo(string.Format("[检查点恢复] 放行 恢复 物品={0} 剩余={1}", NameOf(itemSlot == null ? null : itemSlot.prefab), Pending.Count));
                    // Once every snapshot item has been restored, the window closes early instead
                    // of waiting for expiry.
                    if (Pending.Count == 0) Clear("快照物品已全部恢复");
                    return false;
                }
                return true;
            }
            catch (Exception exception) { _log?.LogWarning("[检查点恢复] 校验失败：" + exception.Message); return true; }
        }
        /// <summary>
        /// Clear runs first, so a new RegainItems always discards any earlier snapshot before
        /// building its own.
        /// </summary>
        private static void StartContext()
        {
            if (Character.localCharacter == null) return;
            Clear("新的 RegainItems");
            Character character = Character.localCharacter;
            CharacterItems items = character.refs == null ? null : character.refs.items;
            if (items != null && items.droppedItems != null)
                foreach (PhotonView view in items.droppedItems)
                    if (view != null) Add(view.GetComponent<Item>());
            Player player = character.player;
            if (player != null)
            {
                if (player.itemSlots != null) foreach (ItemSlot slot in player.itemSlots) Add(slot == null ? null : slot.prefab);
                Add(player.tempFullSlot == null ? null : player.tempFullSlot.prefab);
            }
            // The empty-batch mode is chosen only when the snapshot produced no keys at all.
            _active = true; _emptyBatch = Pending.Count == 0; _until = Time.time + ContextSeconds;
            _emptyStarted = false; _emptyLast = 0f; _emptyCount = 0;
            _log?.LogInfo(string.Format("[检查点恢复] 开始 待恢复={0} 空快照={1} 窗口={2:F0}s", Pending.Count, _emptyBatch, ContextSeconds));
        }
        private static void Add(Item item)
        {
            string key = KeyOf(item);
            if (key == null) return;
            // TryGetValue leaves count at 0 for a new key, so the first add stores 1.
            int count; Pending.TryGetValue(key, out count); Pending[key] = count + 1;
        }
        private static void Clear(string reason)
        {
            // Only logs when a window was active, so repeated clears stay quiet.
            if (_active) _log?.LogInfo("[检查点恢复] 结束：" + reason);
            _active = false; _emptyBatch = false; _emptyStarted = false; _emptyLast = 0f; _emptyCount = 0;
            _until = 0f; Pending.Clear();
        }
        private static string KeyOf(Item item)
        {
            if (item == null) return null;
            // A nonzero itemID is preferred; otherwise the scene name with "(Clone)" removed is
            // used, e.g. "Axe(Clone)" gives "name:Axe".
            if (item.itemID != 0) return "id:" + item.itemID;
            return "name:" + item.name.Replace("(Clone)", string.Empty).Trim();
        }
        private static string NameOf(Item item) { return item == null ? "?" : (item.name + "#" + item.itemID); }
        private static object Get(object instance, string property)
        {
            if (instance == null) return null;
            Type type = instance.GetType(); PropertyInfo info;
            if (!Properties.TryGetValue(property, out info))
            { info = type.GetProperty(property, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public); Properties[property] = info; }
            return info == null ? null : info.GetValue(instance);
        }
        /// <summary>
        /// Calls the call object's Argument(int) method by reflection; if no such method exists,
        /// null is returned.
        /// </summary>
        private static object Argument(object call, int index)
        {
            if (call == null) return null;
            Type type = call.GetType(); string key = "Argument" + index; MethodInfo method;
            if (!Methods.TryGetValue(key, out method))
            { method = type.GetMethod("Argument", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[] { typeof(int) }, null); Methods[key] = method; }
            return method == null ? null : method.Invoke(call, new object[] { index });
        }
    }
}
