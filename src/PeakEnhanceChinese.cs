/*
 * Checks item-spawn requests that other players send to the master client over Photon, turns
 * quoted item prefab names in notice text into the game's display names, and picks Chinese or
 * English for the messages. The guard is a Harmony prefix on another mod's RpcRouter.Inspect. It
 * logs slot drops and slot removals, turning each removal into a short-lived token that names the
 * removed item and what that item can produce. When an InstantiateAndGrabRPC arrives, the guard
 * matches the requested item against those tokens, guidebook pages, Bugfix items and the custom
 * blacklist. It then lets the request through, reports it as suspect, or blocks it. Item data
 * comes from ItemDatabase by reflection, falling back to every loaded Item, and is read once.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace PeakSentinel.Chinese
{
    // Replaces quoted item prefab names in notice text with their localized display names.
    internal static class ItemNames
    {
        /// <summary>
        /// Keys ignore case, so "Rope" and "rope" share one entry, and whichever casing resolves
        /// first fills it.
        /// </summary>
        private static readonly Dictionary<string, string> Cache =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Reflected ItemDatabase.TryGetItem, or null when the type or method cannot be found.
        /// </summary>
        private static MethodInfo _lookup;
        /// <summary>
        /// Set before the reflection runs, so a failed lookup is not tried again and Find just
        /// returns null from then on.
        /// </summary>
        private static bool _lookupReady;

        /// <summary>
        /// Returns the text unchanged when it is null or empty, or when anything in the replacement
        /// throws.
        /// </summary>
        internal static string Localize(string action)
        {
            if (String.IsNullOrEmpty(action)) return action;

            try
            {
                // Resolve answers null for names it cannot localize, and ItemNameText keeps such
                // quotes as they are.
                return ItemNameText.Replace(action, Resolve);
            }
            catch (Exception)
            {
                return action;
            }
        }

        // Item.GetName(), else the game's own localization key NAME_<prefab>; anything that comes back
        // as an LOC placeholder or is identical to the input name is no localization and answers null
        internal static string Resolve(string name)
        {
            string value;
            // Only successful answers are cached, so a name that fails to resolve is looked up
            // again on every call.
            if (Cache.TryGetValue(name, out value)) return value;

            string answer = null;
            try
            {
                // The item's own GetName() comes first; the localization key is tried only when
                // that gives nothing usable.
                Item item = Find(name);
                if (item != null)
                {
                    string display = item.GetName();
                    if (Usable(display, name)) answer = display;
                }

                if (answer == null)
                {
                    // The key is the prefab name with a NAME_ prefix, so "Rope" is looked up as
                    // "NAME_Rope".
                    string key = LocalizedText.GetText("NAME_" + name, true);
                    if (Usable(key, name)) answer = key;
                }
            }
            catch (Exception)
            {
                // Any exception from the game lookups counts as "no localization" rather than
                // reaching Localize.
                answer = null;
            }

            if (answer != null) Cache[name] = answer;
            return answer;
        }

        private static Item Find(string name)
        {
            try
            {
                if (!_lookupReady)
                {
                    _lookupReady = true;
                    // The type is looked up by name in the assembly that defines Item, so this
                    // compiles without a direct reference to it.
                    Type database = typeof(Item).Assembly.GetType("ItemDatabase");
                    // The signature is (string, out Item), and MakeByRefType supplies the out
                    // parameter type.
                    _lookup = database == null
                        ? null
                        : database.GetMethod(
                            "TryGetItem",
                            BindingFlags.Public | BindingFlags.Static,
                            null,
                            new Type[] { typeof(string), typeof(Item).MakeByRefType() },
                            null);
                }

                if (_lookup == null) return null;

                // Reflection writes the out value back into args[1], so the array must stay in
                // this variable until after Invoke.
                object[] args = new object[] { name, null };
                return (bool)_lookup.Invoke(null, args) ? args[1] as Item : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Rejects null or empty text, "LOC: " placeholders and text equal to the prefab name; the
        /// comparison is ordinal, so a change only in letter case still counts as usable.
        /// </summary>
        private static bool Usable(string value, string original)
        {
            return !String.IsNullOrEmpty(value)
                && !value.StartsWith("LOC: ", StringComparison.Ordinal)
                && !String.Equals(value, original, StringComparison.Ordinal);
        }
    }

    // Rewrites names quoted with “…” or '…' whose resolved display name differs from the name itself;
    // names that do not resolve stay untouched.
    internal static class ItemNameText
    {
        /// <summary>
        /// Matches “name” or 'name' of 1 to 80 characters containing no closing quote; group 1
        /// holds the curly-quoted form and group 2 the single-quoted form.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex Quoted =
            new System.Text.RegularExpressions.Regex(@"“([^”]{1,80})”|'([^']{1,80})'",
                System.Text.RegularExpressions.RegexOptions.Compiled);

        internal static string Replace(string text, Func<string, string> resolve)
        {
            if (String.IsNullOrEmpty(text) || resolve == null) return text;

            // Each match is handled separately, so one text can have several names replaced and
            // others kept.
            return Quoted.Replace(text, delegate(System.Text.RegularExpressions.Match match)
            {
                string name = match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value;
                string display = resolve(name);
                // Null, empty or identical answers return the whole match, quotes included,
                // unchanged.
                if (String.IsNullOrEmpty(display) || display == name) return match.Value;
                // Keeps the match's own first and last characters, so 'Rope' whose name resolves
                // to "X" becomes 'X', and a curly-quoted name keeps its curly quotes.
                return match.Value.Substring(0, 1) + display + match.Value.Substring(match.Value.Length - 1);
            });
        }
    }

    // Master-side check of InstantiateAndGrabRPC requests against the items a sender recently removed
    // from its own slots.
    internal static class ItemSpawnGuard
    {
        /// <summary>
        /// A removal token can back a spawn only within 10 seconds of the removal.
        /// </summary>
        private const float SourceWindowSeconds = 10f;
        /// <summary>
        /// A removal from a slot dropped within the last 5 seconds is treated as part of the drop.
        /// </summary>
        private const float DropWindowSeconds = 5f;
        private const float SourceRetentionSeconds = 30f;
        /// <summary>
        /// Each actor keeps at most 4 tokens; older ones are dropped first.
        /// </summary>
        private const int MaxTokensPerActor = 4;
        /// <summary>
        /// Cap across all actors; the earliest added tokens are removed once the list grows past
        /// 128.
        /// </summary>
        private const int MaxTokens = 128;

        /// <summary>
        /// One slot removal by one actor, with a copy of what the removed item can produce, so
        /// later changes to the shared table do not alter it.
        /// </summary>
        private sealed class SpawnToken
        {
            internal int Actor;
            internal int Slot;
            internal string Source;
            internal bool Known;
            internal bool Guidebook;
            internal HashSet<string> Outputs;
            internal float Time;
        }

        /// <summary>
        /// Records that an actor dropped from a given slot at a given time; RememberSource reads
        /// it.
        /// </summary>
        private sealed class DropMark
        {
            internal int Actor;
            internal int Slot;
            internal float Time;
        }

        /// <summary>
        /// What a prefab can legitimately produce. Known is set when it has an
        /// Action_ConsumeAndSpawn output or spawns guidebook pages.
        /// </summary>
        private sealed class SourceInfo
        {
            internal bool Known;
            internal bool Guidebook;
            internal HashSet<string> Outputs = new HashSet<string>(StringComparer.Ordinal);
        }

        private static readonly List<SpawnToken> Tokens = new List<SpawnToken>();
        private static readonly List<DropMark> Drops = new List<DropMark>();
        /// <summary>
        /// Filled once by EnsureDatabase; every named item gets an entry, including ones with Known
        /// false.
        /// </summary>
        private static readonly Dictionary<string, SourceInfo> SourceInfoByName =
            new Dictionary<string, SourceInfo>(StringComparer.Ordinal);
        /// <summary>
        /// Names of Bugfix bug items, plus "Bugfix" itself.
        /// </summary>
        private static readonly HashSet<string> BugItems = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Keyed by Unity object name; the first item seen with a name wins.
        /// </summary>
        private static readonly Dictionary<string, Item> ItemMap = new Dictionary<string, Item>(StringComparer.Ordinal);
        /// <summary>
        /// The assembly passed to Apply, searched by name for RpcRouter and SentinelHooks.
        /// </summary>
        private static Assembly _mod;
        /// <summary>
        /// The BlockCheatSpawns entry found by reflection; null while it has not been found.
        /// </summary>
        private static ConfigEntry<bool> _originalBlock;
        /// <summary>
        /// Keeps the read failure from being logged more than once.
        /// </summary>
        private static bool _warnedOriginalLookup;
        private static ManualLogSource _log;
        private static MethodInfo _methodOf;
        /// <summary>
        /// Set only after the patch is applied, and InspectPrefix does nothing until then.
        /// </summary>
        private static bool _installed;
        /// <summary>
        /// Set before reading, so the table is built at most once per process, even when the read
        /// fails or the items load later.
        /// </summary>
        private static bool _databaseRead;
        /// <summary>
        /// Room and scene seen on the last inspected RPC; when either changes, tokens and drops are
        /// cleared.
        /// </summary>
        private static string _room;
        private static string _scene;

        /// <summary>
        /// Patches RpcRouter.Inspect(Hashtable, Player) with InspectPrefix. A missing router or
        /// Inspect overload, or any exception, logs a warning and leaves the guard off.
        /// </summary>
        internal static void Apply(Harmony harmony, Assembly mod, ManualLogSource log)
        {
            if (mod == null || harmony == null) return;
            _log = log;
            _mod = mod;

            try
            {
                Type router = mod.GetType("PeakSentinel.Network.RpcRouter");
                if (router == null)
                {
                    if (log != null) log.LogWarning("物品防护：找不到 RpcRouter，守卫未接入。");
                    return;
                }

                MethodInfo inspect = router.GetMethod(
                    "Inspect",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                    null,
                    new Type[] { typeof(ExitGames.Client.Photon.Hashtable), typeof(Photon.Realtime.Player) },
                    null);
                if (inspect == null)
                {
                    if (log != null) log.LogWarning("物品防护：找不到 RpcRouter.Inspect，守卫未接入。");
                    return;
                }

                // Optional; when absent, MethodOf reads the method name from the RPC hashtable
                // instead.
                _methodOf = router.GetMethod("MethodOf", BindingFlags.Public | BindingFlags.Static);
                harmony.Patch(
                    inspect,
                    prefix: new HarmonyMethod(typeof(ItemSpawnGuard).GetMethod(
                        "InspectPrefix",
                        BindingFlags.Static | BindingFlags.NonPublic)));
                _installed = true;
                if (log != null) log.LogInfo("物品防护：已接入（来源账本 + InstantiateAndGrabRPC 拦截；可疑来源只提示）。");
            }
            catch (Exception exception)
            {
                if (log != null) log.LogWarning("物品防护：接入失败，守卫未生效：" + exception.Message);
            }
        }

        /// <summary>
        /// Harmony prefix that returns false to skip RpcRouter.Inspect for this RPC and true to let
        /// it run. Unexpected shapes and exceptions let the RPC through.
        /// </summary>
        private static bool InspectPrefix(ExitGames.Client.Photon.Hashtable rpc, Photon.Realtime.Player sender)
        {
            if (!_installed || rpc == null || sender == null) return true;
            // Only the master client checks, and RPCs from itself or from the master are never
            // checked.
            if (!PhotonNetwork.IsMasterClient || sender.IsLocal || sender.IsMasterClient) return true;

            try
            {
                // In a Photon RPC hashtable, key 0 holds the view id and key 4 the parameter
                // array.
                object rawViewId = rpc[(byte)0];
                if (!(rawViewId is int)) return true;
                int viewId = (int)rawViewId;

                // Runs before any bookkeeping, so tokens from an earlier room or scene cannot back
                // a spawn here.
                ClearIfContextChanged();
                string method = MethodOf(rpc);
                object[] arguments = rpc[(byte)4] as object[];
                // The slot is argument 1 for DropItemRpc and argument 0 for DropItemFromSlotRPC.
                if (method == "DropItemRpc")
                {
                    MarkDrop(sender, arguments, 1);
                    return true;
                }

                if (method == "DropItemFromSlotRPC")
                {
                    MarkDrop(sender, arguments, 0);
                    return true;
                }

                if (method == "RPCRemoveItemFromSlot")
                {
                    RememberSource(sender, viewId, arguments);
                    return true;
                }

                // Whether InstantiateAndGrabRPC can be blocked outside the custom blacklist
                // depends on the BlockCheatSpawns setting.
                if (method == "InstantiateAndGrabRPC")
                    return InspectSpawn(sender, arguments, OriginalBlockEnabled());

                if (method == "RPC_SpawnItemInHandMaster")
                    return InspectInHandSpawn(sender, arguments);
            }
            catch (Exception exception)
            {
                if (_log != null) _log.LogWarning("[物品防护] 校验失败，已放行：" + exception.Message);
            }
            return true;
        }

        /// <summary>
        /// Only the custom blacklist applies to in-hand spawns; no source check is made.
        /// </summary>
        private static bool InspectInHandSpawn(Photon.Realtime.Player sender, object[] arguments)
        {
            string item = arguments != null && arguments.Length > 0 ? arguments[0] as string : null;
            if (String.IsNullOrEmpty(item)) return true;

            // A disabled blacklist or an item that is not on it lets the request through.
            if (!ItemBlacklist.Enabled || !ItemBlacklist.Contains(item)) return true;
            string display = ItemBlacklist.DisplayName(item);
            if (_log != null)
                _log.LogInfo(String.Format(
                    "[自选黑名单] 拦截 {0}#{1}: {2}（RPC_SpawnItemInHandMaster）",
                    ModAccess.PlainName(sender),
                    sender.ActorNumber,
                    display));
            return Block(sender, Language.T($"自选黑名单：{display}（直接塞入手中）", $"Custom blacklist: {display} (spawned directly into hand)"));
        }

        /// <summary>
        /// When masterBlocking is off, only blacklisted items are blocked. When it is on, a spawn
        /// with no checkable source is blocked, while unverifiable guidebook, Bugfix and
        /// unknown-source spawns are only reported. Block can still let the request through for a
        /// whitelisted sender.
        /// </summary>
        private static bool InspectSpawn(Photon.Realtime.Player sender, object[] arguments, bool masterBlocking)
        {
            string item = arguments != null && arguments.Length > 0 ? arguments[0] as string : null;
            // Computed before the empty check; messages use it, and DisplayName receives the raw
            // value, possibly null.
            string name = ItemBlacklist.DisplayName(item);
            PhotonView view = ViewAt(arguments, 1);
            // -1 marks a missing view or owner, and that case lands in the ownership branch below.
            int owner = view == null || view.Owner == null ? -1 : view.Owner.ActorNumber;
            // Blacklisted items are blocked on every failing path, even with masterBlocking off.
            bool selected = ItemBlacklist.Enabled && ItemBlacklist.Contains(item);

            if (String.IsNullOrEmpty(item))
            {
                if (!masterBlocking) return true;
                return Block(sender, Language.T("通过 InstantiateAndGrabRPC 请求生成空物品名", "InstantiateAndGrabRPC requested an empty item name"));
            }

            // The spawn must target a PhotonView that the sender itself owns.
            if (view == null || owner != sender.ActorNumber)
            {
                if (!masterBlocking && !selected) return true;
                return Block(sender, Language.T($"把“{name}”生成给了别人（目标不是发送者）", $"spawned \"{name}\" for someone else (target is not the sender)"));
            }

            // Removes stale tokens first, so FindToken and the per-actor counts only see tokens
            // from the last 10 seconds.
            TrimTokens();
            SpawnToken token = FindToken(sender, item);
            if (token != null)
            {
                // Same test as FindToken's preferred match; a fallback token reaches here only
                // when no token in the window can produce the item.
                bool sourceMatches =
                    (token.Guidebook && IsGuidebook(item))
                    || (token.Known && token.Outputs.Contains(item));

                if (sourceMatches)
                {
                    // Consumed so that one removal backs only one spawn.
                    Consume(token);
                    if (_log != null)
                        _log.LogInfo(String.Format(
                            "[物品防护] 放行 发送者={0}#{1} 来源={2} 物品={3}",
                            ModAccess.PlainName(sender), sender.ActorNumber, token.Source, name));
                    return true;
                }

                // The token is consumed on a mismatch too, so a second request cannot reuse it.
                Consume(token);
                // A Known source has a full list of outputs, so requesting something outside that
                // list is a real mismatch.
                if (token.Known)
                {
                    if (!masterBlocking && !selected) return true;
                    return Block(sender, Language.T($"来源与请求不匹配：消耗了“{token.Source}”，请求“{name}”（该源物品没有此产物）", $"source/output mismatch: consumed \"{token.Source}\", requested \"{name}\" (this source has no such output)"));
                }

                if (selected)
                {
                    if (_log != null)
                        _log.LogInfo(String.Format(
                            "[自选黑名单] 拦截 {0}#{1}: {2}（来源未知）",
                            ModAccess.PlainName(sender), sender.ActorNumber, name));
                    return Block(sender, Language.T($"自选黑名单：{name}（来源无法验证）", $"Custom blacklist: {name} (source unverified)"));
                }

                // An unknown source cannot be checked either way, so with blocking on it is only
                // reported and then allowed.
                if (!masterBlocking) return true;
                Suspect(sender, Language.T($"来源无法验证：消耗了“{token.Source}”，请求“{name}”（来源物品未识别，可能是正常烹饪、指南书、其他模组或作弊菜单）", $"unverified source: consumed \"{token.Source}\", requested \"{name}\" (source not recognized; could be cooking, guidebook, another mod, or a cheat menu)"));
                return true;
            }

            // Reached only when the sender has no token in the window.
            if (IsGuidebook(item))
            {
                if (selected)
                {
                    if (_log != null)
                        _log.LogInfo(String.Format(
                            "[自选黑名单] 拦截 {0}#{1}: {2}（指南书）",
                            ModAccess.PlainName(sender), sender.ActorNumber, name));
                    return Block(sender, Language.T($"自选黑名单：{name}（指南书）", $"Custom blacklist: {name} (guidebook)"));
                }
                if (!masterBlocking) return true;
                Suspect(sender, Language.T($"无法确认来源的指南书页面“{name}”（可能是正常指南书或其他模组；只提示，不拦截）", $"unverified guidebook page \"{name}\" (could be a normal guidebook or another mod; notice only, not blocked)"));
                return true;
            }

            if (IsBugItem(item))
            {
                if (selected)
                {
                    if (_log != null)
                        _log.LogInfo(String.Format(
                            "[自选黑名单] 拦截 {0}#{1}: {2}（Bugfix）",
                            ModAccess.PlainName(sender), sender.ActorNumber, name));
                    return Block(sender, Language.T($"自选黑名单：{name}（Bugfix）", $"Custom blacklist: {name} (Bugfix)"));
                }
                if (!masterBlocking) return true;
                Suspect(sender, Language.T($"无法确认来源的 Bugfix 物品“{name}”（可能是正常拔蜱虫或其他模组；只提示，不拦截）", $"unverified Bugfix item \"{name}\" (could be normal tick removal or another mod; notice only, not blocked)"));
                return true;
            }

            // Reached with no token and an item that is neither a guidebook page nor a Bugfix
            // item: nothing backs the spawn.
            if (!masterBlocking && !selected) return true;
            if (selected)
            {
                if (_log != null)
                    _log.LogInfo(String.Format(
                        "[自选黑名单] 拦截 {0}#{1}: {2}（无来源）",
                        ModAccess.PlainName(sender), sender.ActorNumber, name));
                return Block(sender, Language.T($"自选黑名单：{name}（没有消耗源物品）", $"Custom blacklist: {name} (no source consumed)"));
            }
            return Block(sender, Language.T($"用 InstantiateAndGrabRPC 凭空生成“{name}”（没有消耗源物品）", $"spawned \"{name}\" via InstantiateAndGrabRPC without consuming a source item"));
        }

        /// <summary>
        /// Records a removal as a token. The RPC's view must belong to the sender and carry a
        /// Player, and the slot must fit in a byte (0-255), because GetItemSlot takes one.
        /// </summary>
        private static void RememberSource(Photon.Realtime.Player sender, int viewId, object[] arguments)
        {
            PhotonView view = PhotonView.Find(viewId);
            if (view == null
                || view.Owner == null
                || view.Owner.ActorNumber != sender.ActorNumber)
            {
                return;
            }

            Player player = view.GetComponent<Player>();
            int slot = IntAt(arguments, 0, -1);
            // An unreadable slot argument comes back as -1 and is rejected here.
            if (player == null || slot < 0 || slot > byte.MaxValue) return;

            ItemSlot source = player.GetItemSlot((byte)slot);
            if (source == null || source.IsEmpty()) return;

            // The slot's current prefab becomes the token's source.
            string prefab = source.GetPrefabName();
            if (String.IsNullOrEmpty(prefab)) return;

            // A removal right after a drop of the same slot is the drop itself, not a consumed source.
            if (RecentDrop(sender.ActorNumber, slot))
            {
                if (_log != null)
                    _log.LogInfo(String.Format(
                        "[物品防护] 丢弃移除不记账 发送者={0}#{1} 槽位={2} 物品={3}",
                        ModAccess.PlainName(sender), sender.ActorNumber, slot, prefab));
                return;
            }

            // A prefab missing from the table gives an unknown token with empty outputs, which can
            // only produce a suspect report.
            SourceInfo info = SourceOf(prefab);
            SpawnToken token = new SpawnToken
            {
                Actor = sender.ActorNumber,
                Slot = slot,
                Source = prefab,
                Known = info != null && info.Known,
                Guidebook = info != null && info.Guidebook,
                Outputs = info == null
                    ? new HashSet<string>(StringComparer.Ordinal)
                    : new HashSet<string>(info.Outputs, StringComparer.Ordinal),
                Time = Time.time
            };
            Tokens.Add(token);
            // Trims by age first, then caps this actor; a fifth token in the window removes that
            // actor's earliest one.
            TrimTokens();
            while (Tokens.Count(tokenRecord => tokenRecord.Actor == sender.ActorNumber) > MaxTokensPerActor)
                Tokens.Remove(Tokens.First(tokenRecord => tokenRecord.Actor == sender.ActorNumber));
            if (_log != null)
                _log.LogInfo(String.Format(
                    "[物品防护] 来源 发送者={0}#{1} 槽位={2} 物品={3} 可验证={4}",
                    ModAccess.PlainName(sender), sender.ActorNumber, slot, prefab, token.Known || token.Guidebook));
        }

        /// <summary>
        /// Takes the first in-window token of the sender whose source can produce the item.
        /// Otherwise it takes the sender's newest in-window token, or null when there is none.
        /// </summary>
        private static SpawnToken FindToken(Photon.Realtime.Player sender, string item)
        {
            SpawnToken fallback = null;
            foreach (SpawnToken token in Tokens)
            {
                if (token.Actor != sender.ActorNumber) continue;
                if (Time.time - token.Time > SourceWindowSeconds) continue;
                if ((token.Known && token.Outputs.Contains(item)) || (token.Guidebook && IsGuidebook(item)))
                    return token;
                // Only the time is compared, so among equal times the first token in list order is
                // kept.
                if (fallback == null || token.Time > fallback.Time) fallback = token;
            }
            return fallback;
        }

        private static void Consume(SpawnToken token)
        {
            Tokens.Remove(token);
        }

        /// <summary>
        /// Returns the prefix's answer. Whitelisted senders get a notice and are let through with
        /// true; anyone else is flagged and gets false, which skips Inspect.
        /// </summary>
        private static bool Block(Photon.Realtime.Player sender, string action)
        {
            if (ModAccess.Spares(sender))
            {
                ModAccess.Notice(sender, Language.T("白名单放行：", "Whitelisted: ") + action);
                if (_log != null)
                    _log.LogInfo(String.Format(
                        "[物品防护] 白名单放行 {0}#{1}: {2}",
                        ModAccess.PlainName(sender), sender.ActorNumber, action));
                return true;
            }

            // The third argument is passed as true for every block here.
            ModAccess.Flag(sender, action, true);
            if (_log != null)
                _log.LogWarning(String.Format(
                    "[物品防护] 拦截 {0}#{1}: {2}",
                    ModAccess.PlainName(sender), sender.ActorNumber, action));
            return false;
        }

        /// <summary>
        /// Reports without blocking; the caller still returns true. Whitelisted senders only get a
        /// notice.
        /// </summary>
        private static void Suspect(Photon.Realtime.Player sender, string action)
        {
            if (ModAccess.Spares(sender))
            {
                ModAccess.Notice(sender, Language.T("白名单放行：", "Whitelisted: ") + action);
                if (_log != null)
                    _log.LogInfo(String.Format(
                        "[物品防护] 白名单提示 {0}#{1}: {2}",
                        ModAccess.PlainName(sender), sender.ActorNumber, action));
                return;
            }

            ModAccess.Suspect(sender, action);
            if (_log != null)
                _log.LogInfo(String.Format(
                    "[物品防护] 可疑 {0}#{1}: {2}",
                    ModAccess.PlainName(sender), sender.ActorNumber, action));
        }

        /// <summary>
        /// Negative or unconvertible slot arguments record nothing.
        /// </summary>
        private static void MarkDrop(Photon.Realtime.Player sender, object[] arguments, int slotIndex)
        {
            int slot = IntAt(arguments, slotIndex, -1);
            if (slot < 0) return;

            Drops.Add(new DropMark
            {
                Actor = sender.ActorNumber,
                Slot = slot,
                Time = Time.time
            });
            TrimDrops();
        }

        /// <summary>
        /// Same actor and slot within 5 seconds; the trim already removes older marks, and the time
        /// test repeats the same bound.
        /// </summary>
        private static bool RecentDrop(int actor, int slot)
        {
            TrimDrops();
            return Drops.Any(drop =>
                drop.Actor == actor
                && drop.Slot == slot
                && Time.time - drop.Time <= DropWindowSeconds);
        }

        /// <summary>
        /// Null when the database read failed or the prefab has no entry.
        /// </summary>
        private static SourceInfo SourceOf(string prefab)
        {
            EnsureDatabase();
            SourceInfo info;
            return SourceInfoByName.TryGetValue(prefab, out info) ? info : null;
        }

        /// <summary>
        /// The name-prefix test, ignoring case, still works when the database could not be read.
        /// </summary>
        private static bool IsGuidebook(string prefab)
        {
            EnsureDatabase();
            Item item = ItemOf(prefab);
            return (item != null && item.GetComponent<Guidebook>() != null)
                || (!String.IsNullOrEmpty(prefab)
                    && prefab.StartsWith("GuidebookPage", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True for names from Bugfix components, for "Bugfix" itself, and for a mapped item named
        /// "Bugfix".
        /// </summary>
        private static bool IsBugItem(string prefab)
        {
            EnsureDatabase();
            if (BugItems.Contains(prefab)) return true;
            Item item = ItemOf(prefab);
            return item != null && item.name == "Bugfix";
        }

        /// <summary>
        /// Returns the first mapped item whose name matches exactly, or null for an empty or
        /// unknown name.
        /// </summary>
        private static Item ItemOf(string prefab)
        {
            EnsureDatabase();
            if (String.IsNullOrEmpty(prefab)) return null;

            foreach (Item item in ItemMap.Values)
            {
                if (String.Equals(item.name, prefab, StringComparison.Ordinal))
                    return item;
            }
            return null;
        }

        private static void EnsureDatabase()
        {
            // Every caller goes through here, so the first inspected RPC that needs item data pays
            // for the read.
            if (_databaseRead) return;
            _databaseRead = true;

            try
            {
                // Prefer the runtime ItemDatabase.itemLookup; fall back to every loaded Item.
                Type databaseType = typeof(Item).Assembly.GetType("ItemDatabase");
                object database = null;
                if (databaseType != null)
                {
                    // FlattenHierarchy lets a static Instance declared on a base class be found.
                    PropertyInfo instance = databaseType.GetProperty(
                        "Instance",
                        BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                    database = instance == null ? null : instance.GetValue(null);
                }

                IEnumerable<Item> items = null;
                if (database != null && databaseType != null)
                {
                    // The dictionary values are cast to Item lazily, so a non-Item value throws
                    // during the loop below. The catch then logs it, and the entries read before
                    // that stay in place.
                    FieldInfo lookupField = databaseType.GetField("itemLookup", BindingFlags.Public | BindingFlags.Instance);
                    IDictionary lookup = lookupField == null ? null : lookupField.GetValue(database) as IDictionary;
                    if (lookup != null) items = lookup.Values.Cast<Item>();
                }
                // Used when there is no database instance or lookup; FindObjectsOfTypeAll also
                // returns loaded assets that are not in a scene.
                if (items == null) items = Resources.FindObjectsOfTypeAll<Item>();

                foreach (Item item in items)
                {
                    // Skips null and unnamed items and later duplicates, so the first item with a
                    // name sets its source info.
                    if (item == null || String.IsNullOrEmpty(item.name) || ItemMap.ContainsKey(item.name)) continue;
                    ItemMap[item.name] = item;
                    SourceInfo info = new SourceInfo();
                    // Each consume-and-spawn action adds its output; an item with two such actions
                    // spawning A and B gets Outputs {A, B} and Known true.
                    foreach (Action_ConsumeAndSpawn action in item.GetComponents<Action_ConsumeAndSpawn>())
                    {
                        if (action != null && action.itemToSpawn != null && !String.IsNullOrEmpty(action.itemToSpawn.name))
                        {
                            info.Outputs.Add(action.itemToSpawn.name);
                            info.Known = true;
                        }
                    }
                    // A guidebook-page spawner is Known even without outputs, and matching then
                    // uses IsGuidebook on the requested item.
                    if (item.GetComponent<Action_SpawnGuidebookPage>() != null)
                    {
                        info.Guidebook = true;
                        info.Known = true;
                    }
                    SourceInfoByName[item.name] = info;
                }

                // Every Bugfix's bug item counts as a Bugfix item.
                foreach (Bugfix bugfix in Resources.FindObjectsOfTypeAll<Bugfix>())
                {
                    if (bugfix != null && bugfix.bugItem != null && !String.IsNullOrEmpty(bugfix.bugItem.name))
                        BugItems.Add(bugfix.bugItem.name);
                }
                // Added even when no Bugfix component was found.
                BugItems.Add("Bugfix");

                if (_log != null)
                    _log.LogInfo(String.Format(
                        "[物品防护] 物品来源表：{0} 个物品，{1} 个 Bugfix 物品。",
                        SourceInfoByName.Count, BugItems.Count));
            }
            catch (Exception exception)
            {
                if (_log != null)
                    _log.LogWarning("[物品防护] 读取物品数据库失败，来源无法验证：" + exception.Message);
            }
        }

        /// <summary>
        /// Exposes the same setting check to other classes.
        /// </summary>
        internal static bool OriginalBlockingEnabled
        {
            get { return OriginalBlockEnabled(); }
        }

        /// <summary>
        /// The setting is searched for again on every call while it is still missing, so it is
        /// picked up once SentinelHooks.Window exists.
        /// </summary>
        private static bool OriginalBlockEnabled()
        {
            // Follows the original mod's BlockCheatSpawns setting; treated as on while it cannot be read.
            if (_originalBlock == null) TryReadOriginalBlock();
            // A missing setting counts as on, so an unread setting keeps blocking active.
            return _originalBlock == null || _originalBlock.Value;
        }

        /// <summary>
        /// Walks SentinelHooks.Window, then its private _settings, then Protection, then
        /// BlockCheatSpawns, expecting a ConfigEntry&lt;bool&gt;. A missing link leaves the field
        /// null quietly, and an exception warns only once.
        /// </summary>
        private static void TryReadOriginalBlock()
        {
            try
            {
                if (_mod == null) return;
                Type hooks = _mod.GetType("PeakSentinel.Patches.SentinelHooks");
                PropertyInfo window = hooks == null
                    ? null
                    : hooks.GetProperty("Window", BindingFlags.Public | BindingFlags.Static);
                object moduleWindow = window == null ? null : window.GetValue(null);
                if (moduleWindow == null) return;

                System.Reflection.FieldInfo settingsField = moduleWindow.GetType().GetField("_settings", BindingFlags.NonPublic | BindingFlags.Instance);
                object settings = settingsField == null ? null : settingsField.GetValue(moduleWindow);
                PropertyInfo protection = settings == null ? null : settings.GetType().GetProperty("Protection", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                object protectionRoot = protection == null ? null : protection.GetValue(settings);
                PropertyInfo block = protectionRoot == null ? null : protectionRoot.GetType().GetProperty("BlockCheatSpawns", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                _originalBlock = block == null ? null : block.GetValue(protectionRoot) as ConfigEntry<bool>;
                if (_originalBlock != null && _log != null)
                    _log.LogInfo("物品防护：已同步原版 F6 物品页“拦截作弊物品刷出”开关。");
            }
            catch (Exception exception)
            {
                if (!_warnedOriginalLookup)
                {
                    _warnedOriginalLookup = true;
                    if (_log != null)
                        _log.LogWarning("物品防护：无法读取原版物品页开关，暂按开启处理：" + exception.Message);
                }
            }
        }

        /// <summary>
        /// Prefers the router's own MethodOf and ignores any exception from it. Otherwise it reads
        /// the method name at key 3, or an index at key 5 into the server settings' RpcList; index
        /// 2 gives RpcList[2]. Returns null when none of these applies.
        /// </summary>
        private static string MethodOf(ExitGames.Client.Photon.Hashtable rpc)
        {
            try
            {
                if (_methodOf != null) return _methodOf.Invoke(null, new object[] { rpc }) as string;
            }
            catch (Exception)
            {
            }

            object named = rpc[(byte)3];
            if (named is string) return (string)named;
            object id = rpc[(byte)5];
            // The index is checked against RpcList's count, so an out-of-range byte gives null
            // instead of throwing.
            if (id is byte && PhotonNetwork.PhotonServerSettings != null
                && (byte)id < PhotonNetwork.PhotonServerSettings.RpcList.Count)
                return PhotonNetwork.PhotonServerSettings.RpcList[(byte)id];
            return null;
        }

        /// <summary>
        /// Accepts byte or int directly and tries Convert for other values. A missing index, null,
        /// or failed conversion gives the fallback.
        /// </summary>
        private static int IntAt(object[] arguments, int index, int fallback)
        {
            object value = arguments != null && arguments.Length > index ? arguments[index] : null;
            if (value is byte) return (byte)value;
            if (value is int) return (int)value;
            try { return value == null ? fallback : Convert.ToInt32(value); }
            catch (Exception) { return fallback; }
        }

        /// <summary>
        /// Accepts a PhotonView or an int view id; anything else, or an id that does not resolve,
        /// gives null.
        /// </summary>
        private static PhotonView ViewAt(object[] arguments, int index)
        {
            object value = arguments != null && arguments.Length > index ? arguments[index] : null;
            PhotonView view = value as PhotonView;
            if (view != null) return view;
            if (value is int) return PhotonView.Find((int)value);
            return null;
        }

        private static void ClearIfContextChanged()
        {
            // An empty name stands for no current room, so leaving a room also counts as a change.
            string room = PhotonNetwork.CurrentRoom == null ? String.Empty : PhotonNetwork.CurrentRoom.Name;
            string scene = SceneManager.GetActiveScene().name;
            // Only tokens and drop marks are cleared; the item table and caches stay.
            if (room != _room || scene != _scene)
            {
                _room = room;
                _scene = scene;
                Tokens.Clear();
                Drops.Clear();
            }
        }

        private static void TrimTokens()
        {
            float now = Time.time;
            // Removes everything older than the 10-second window; the 30-second pass before it
            // removes nothing the second pass would keep.
            Tokens.RemoveAll(token => now - token.Time > SourceRetentionSeconds);
            Tokens.RemoveAll(token => now - token.Time > SourceWindowSeconds);
            // Keeps the last 128 tokens in the order they were added.
            if (Tokens.Count > MaxTokens) Tokens.RemoveRange(0, Tokens.Count - MaxTokens);
        }

        private static void TrimDrops()
        {
            float now = Time.time;
            Drops.RemoveAll(drop => now - drop.Time > DropWindowSeconds);
        }
    }

    /// <summary>
    /// Chooses between the Chinese and English text of a message.
    /// </summary>
    internal static class Language
    {
        internal const string Chinese = "zh-CN";
        internal const string EnglishCode = "en";

        /// <summary>
        /// Chinese until Initialize runs.
        /// </summary>
        private static string _current = Language.Chinese;

        internal static ConfigEntry<string> Setting { get; private set; }

        internal static bool English
        {
            get { return String.Equals(_current, Language.EnglishCode, StringComparison.OrdinalIgnoreCase); }
        }

        internal static string Current
        {
            get { return English ? Language.EnglishCode : Language.Chinese; }
        }

        /// <summary>
        /// "en" or "english", ignoring case, selects English; anything else, including a null
        /// setting, selects Chinese. The value is read once, so later edits to the entry take
        /// effect only after another Initialize.
        /// </summary>
        internal static void Initialize(ConfigEntry<string> setting)
        {
            Setting = setting;
            string raw = setting == null ? null : setting.Value;
            _current = String.Equals(raw, Language.EnglishCode, StringComparison.OrdinalIgnoreCase)
                       || String.Equals(raw, "english", StringComparison.OrdinalIgnoreCase)
                ? Language.EnglishCode
                : Language.Chinese;
        }

        /// <summary>
        /// Both texts are built by the caller even though only one is returned.
        /// </summary>
        internal static string T(string chinese, string english) { return English ? english : chinese; }
    }
}
