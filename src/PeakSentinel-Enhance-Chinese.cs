using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PeakSentinel.Chinese
{
    // 在配置目录里保存永久信任的 UserId，启动和刷新时注入 mod 的信任名单，
    // 并在玩家档案里加一个「永久信任」开关。
    internal static class PermanentTrust
    {
        private const string FileName = "PeakSentinelEnhanceChinese.trust.txt";
        private const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        private const BindingFlags AllStatic = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;

        private static BepInEx.Logging.ManualLogSource _log;
        private static string _path;

        private static readonly HashSet<string> Trusted = new HashSet<string>(StringComparer.Ordinal);
        private static readonly Dictionary<object, UnityEngine.UI.Toggle> Toggles = new Dictionary<object, UnityEngine.UI.Toggle>();
        private static readonly object FileLock = new object();

        internal static void Apply(Harmony harmony, Assembly mod, BepInEx.Logging.ManualLogSource log)
        {
            if (mod == null || harmony == null)
            {
                return;
            }
            _log = log;
            _path = Path.Combine(Paths.ConfigPath, FileName);
            // The file is loaded and merged before the UI hook, so saved players are trusted even
            // if the profile patch below cannot be installed.
            Load();
            EnsureInjected();
            try
            {
                // Only the parameterless Refresh overload is patched.
                MethodInfo refresh = mod.GetType("PeakSentinel.Ui.PlayerProfileView")?.GetMethod("Refresh", AllInstance, null, Type.EmptyTypes, null);
                if (refresh == null)
                {
                    log?.LogWarning("永久信任：找不到 PlayerProfileView.Refresh，UI 未接入。");
                    return;
                }
                harmony.Patch(refresh, postfix: new HarmonyMethod(typeof(PermanentTrust).GetMethod(nameof(ProfileRefreshPostfix), BindingFlags.NonPublic | BindingFlags.Static)));
                log?.LogInfo("永久信任：已接入（玩家档案新增永久信任，文件 " + _path + "）。");
            }
            catch (Exception exception)
            {
                log?.LogWarning("永久信任：UI 接入失败：" + exception.Message);
            }
        }

        private static void ProfileRefreshPostfix(object __instance)
        {
            try
            {
                UnityEngine.UI.Toggle permanent = EnsureUi(__instance);
                if (permanent == null)
                {
                    return;
                }
                object actions = GetField(__instance, "_actions");
                UnityEngine.UI.Toggle trust = GetField(__instance, "_trust") as UnityEngine.UI.Toggle;
                object actorValue = __instance.GetType().GetProperty("Actor", AllInstance)?.GetValue(__instance);
                // A missing or non-int Actor becomes 0. Find then returns whatever the mod maps to
                // 0, and if that is null the toggle is hidden.
                int actor = actorValue is int number ? number : 0;
                Photon.Realtime.Player player = Find(actions, actor);
                bool visible = player != null && !player.IsLocal;
                permanent.gameObject.SetActive(visible);
                if (!visible)
                {
                    return;
                }
                bool isPermanent = IsPermanent(player);
                // Without Notify, setting the state does not fire OnPermanentChanged, so a refresh
                // cannot feed back into saving.
                permanent.SetIsOnWithoutNotify(isPermanent);
                if (trust != null)
                {
                    // While permanent, the mod's own trust toggle is forced on and locked.
                    // Removing trust has to go through the permanent toggle, which also calls
                    // Distrust.
                    trust.interactable = !isPermanent;
                }
                if (isPermanent)
                {
                    // EnsureInjected does nothing while the mod's trusted set cannot be reached,
                    // so earlier calls may have added nothing. The merge is repeated on each
                    // refresh.
                    EnsureInjected();
                    EnsureTrusted(player);
                    if (trust != null)
                    {
                        trust.SetIsOnWithoutNotify(true);
                    }
                }
            }
            catch (Exception exception)
            {
                _log?.LogWarning("永久信任：刷新 UI 失败：" + exception.Message);
            }
        }

        private static UnityEngine.UI.Toggle EnsureUi(object profile)
        {
            if (profile == null)
            {
                return null;
            }
            UnityEngine.UI.Toggle existing;
            // One toggle per profile object. The != null here uses Unity's overloaded comparison,
            // so a destroyed toggle is rebuilt instead of reused.
            if (Toggles.TryGetValue(profile, out existing) && existing != null)
            {
                return existing;
            }
            try
            {
                object ui = GetField(profile, "_ui");
                UnityEngine.UI.Toggle trust = GetField(profile, "_trust") as UnityEngine.UI.Toggle;
                object root = GetField(profile, "_root");
                if (ui == null || trust == null || root == null)
                {
                    return null;
                }
                // The first method named Toggle with five parameters is used. The arguments below
                // are passed positionally (parent, label, float, bool, UnityAction<bool>), so a
                // different signature throws and is caught below.
                MethodInfo factory = ui.GetType().GetMethods(AllInstance)
                    .FirstOrDefault(method => method.Name == "Toggle" && method.GetParameters().Length == 5);
                if (factory == null)
                {
                    return null;
                }
                Component component = root as Component;
                Transform parent;
                // _root may be held as either a Component or a GameObject. Both are accepted.
                if (component == null)
                {
                    GameObject gameObject = root as GameObject;
                    parent = gameObject != null ? gameObject.transform : null;
                }
                else
                {
                    parent = component.transform;
                }
                if (parent == null)
                {
                    return null;
                }
                UnityAction<bool> changed = delegate(bool value) { OnPermanentChanged(profile, value); };
                UnityEngine.UI.Toggle created = factory.Invoke(ui, new object[]
                {
                    parent,
                    Language.T("永久信任该玩家（重启游戏后仍生效）", "Permanently trust this player (survives game restart)"),
                    19f,
                    false,
                    changed
                }) as UnityEngine.UI.Toggle;
                if (created == null)
                {
                    return null;
                }
                // Places the new toggle directly after the mod's trust toggle in the same parent.
                int index = trust.transform.GetSiblingIndex();
                created.transform.SetSiblingIndex(index + 1);
                Toggles[profile] = created;
                return created;
            }
            catch (Exception exception)
            {
                _log?.LogWarning("永久信任：创建 UI 失败：" + exception.Message);
                return null;
            }
        }

        private static void OnPermanentChanged(object profile, bool value)
        {
            try
            {
                object actions = GetField(profile, "_actions");
                object actorValue = profile.GetType().GetProperty("Actor", AllInstance)?.GetValue(profile);
                int actor = actorValue is int number ? number : 0;
                Photon.Realtime.Player player = Find(actions, actor);
                if (player == null || string.IsNullOrEmpty(player.UserId))
                {
                    _log?.LogWarning("永久信任：玩家没有有效 UserId，无法保存。");
                    return;
                }
                // Saves to the file first, then mirrors the change into the mod's session trust.
                // Distrust is needed because EnsureInjected only ever adds IDs and never removes
                // them.
                SetPermanent(player, value);
                if (value)
                {
                    Invoke(actions, "Trust", player);
                }
                else
                {
                    Invoke(actions, "Distrust", player);
                }
                // Re-running Refresh triggers ProfileRefreshPostfix again, which updates the lock
                // on the mod's trust toggle.
                profile.GetType().GetMethod("Refresh", AllInstance, null, Type.EmptyTypes, null)?.Invoke(profile, null);
            }
            catch (Exception exception)
            {
                _log?.LogWarning("永久信任：切换失败：" + exception.Message);
            }
        }

        private static void SetPermanent(Photon.Realtime.Player player, bool value)
        {
            if (player == null || string.IsNullOrEmpty(player.UserId))
            {
                return;
            }
            // The same lock guards the in-memory set, the file write and the merge in
            // EnsureInjected. Save always rewrites the whole file.
            lock (FileLock)
            {
                if (value)
                {
                    Trusted.Add(player.UserId);
                }
                else
                {
                    Trusted.Remove(player.UserId);
                }
                Save();
            }
            EnsureInjected();
        }

        private static bool IsPermanent(Photon.Realtime.Player player)
        {
            return player != null && !string.IsNullOrEmpty(player.UserId) && Trusted.Contains(player.UserId);
        }

        private static void EnsureInjected()
        {
            try
            {
                object report = ModAccess.Report;
                object trust = report?.GetType().GetProperty("Trust", AllInstance)?.GetValue(report);
                FieldInfo field = trust?.GetType().GetField("_trusted", AllInstance);
                HashSet<string> target = field?.GetValue(trust) as HashSet<string>;
                if (target == null)
                {
                    return;
                }
                lock (FileLock)
                {
                    // Merges only. IDs removed from the file stay in the mod's set until the mod
                    // drops them itself.
                    foreach (string id in Trusted)
                    {
                        target.Add(id);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static void EnsureTrusted(Photon.Realtime.Player player)
        {
            if (!IsPermanent(player))
            {
                return;
            }
            try
            {
                object report = ModAccess.Report;
                object trust = report?.GetType().GetProperty("Trust", AllInstance)?.GetValue(report);
                FieldInfo field = trust?.GetType().GetField("_trusted", AllInstance);
                HashSet<string> target = field?.GetValue(trust) as HashSet<string>;
                if (target != null)
                {
                    target.Add(player.UserId);
                }
            }
            catch (Exception)
            {
            }
        }

        private static Photon.Realtime.Player Find(object actions, int actor)
        {
            try
            {
                return actions?.GetType().GetMethod("Find", AllInstance, null, new[] { typeof(int) }, null)?.Invoke(actions, new object[] { actor }) as Photon.Realtime.Player;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void Invoke(object target, string method, params object[] arguments)
        {
            target?.GetType().GetMethod(method, AllInstance)?.Invoke(target, arguments);
        }

        private static object GetField(object instance, string name)
        {
            return instance?.GetType().GetField(name, AllInstance)?.GetValue(instance);
        }

        private static void Load()
        {
            try
            {
                if (string.IsNullOrEmpty(_path) || !File.Exists(_path))
                {
                    return;
                }
                lock (FileLock)
                {
                    // Lines are trimmed, and blank lines and lines starting with '#' are skipped.
                    // Duplicates collapse in the set, and IDs compare case-sensitively.
                    foreach (string raw in File.ReadAllLines(_path, Encoding.UTF8))
                    {
                        string id = raw.Trim();
                        if (id.Length > 0 && !id.StartsWith("#", StringComparison.Ordinal))
                        {
                            Trusted.Add(id);
                        }
                    }
                }
                _log?.LogInfo("永久信任：已加载 " + Trusted.Count + " 个 UserId。");
            }
            catch (Exception exception)
            {
                _log?.LogWarning("永久信任：读取失败：" + exception.Message);
            }
        }

        private static void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                // Written sorted by ordinal order, one ID per line, as UTF-8 without a BOM.
                // Comment and blank lines in a hand-edited file are not written back.
                File.WriteAllLines(_path, Trusted.OrderBy(id => id, StringComparer.Ordinal), new UTF8Encoding(false));
            }
            catch (Exception exception)
            {
                _log?.LogWarning("永久信任：保存失败：" + exception.Message);
            }
        }
    }

    // 把日志/报告里的英文标签换成中文。只改 mod 自己拼的前缀，
    // 不碰玩家名、物品名等日志正文——正文里的名字可能等于 Chains、Items 这些字眼。
    internal static class ReportText
    {
        private static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>
        {
            { "Cheat", "\u4f5c\u5f0a" },
            { "Suspicious", "\u53ef\u7591" },
            { "Blocked", "\u62e6\u622a" },
            { "Recovered", "\u6062\u590d" },
            { "Kicked", "\u8e22\u51fa" },
            { "Fix", "\u4fee\u590d" },
            { "Notice", "\u63d0\u793a" }
        };

        private static readonly Dictionary<string, string> Categories = new Dictionary<string, string>
        {
            { "Cheats", "\u4f5c\u5f0a" },
            { "Items", "\u7269\u54c1" },
            { "Other", "\u5176\u4ed6" }
        };

        /// <summary>
        /// Multiline makes ^ match at each line start. Only a line that begins with a "[...] "
        /// prefix followed by a kind word, whitespace and a category word is changed. The rest of
        /// the line, including names that happen to equal these words, is left untouched.
        /// </summary>
        private static readonly Regex Line = new Regex(
            @"^(\[[^\]]+\] )(Cheat|Suspicious|Blocked|Recovered|Kicked|Fix|Notice)(\s+)(Cheats|Items|Other)",
            RegexOptions.Compiled | RegexOptions.Multiline);

        internal static string Translate(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return Line.Replace(text, delegate(Match match)
            {
                string kind;
                string category;
                // Every alternative in the pattern is a key in Kinds or Categories, so the
                // fallback keeps the English word only if the two lists drift apart. Add a new
                // word to both.
                return match.Groups[1].Value
                    + (Kinds.TryGetValue(match.Groups[2].Value, out kind) ? kind : match.Groups[2].Value)
                    + match.Groups[3].Value
                    + (Categories.TryGetValue(match.Groups[4].Value, out category) ? category : match.Groups[4].Value);
            });
        }
    }

    // 把 <noparse> 包住的玩家名还原成带颜色的富文本，其余标签去掉。
    internal static class RichTextNames
    {
        /// <summary>
        /// The lazy .*? makes each &lt;noparse&gt;...&lt;/noparse&gt; pair a separate match.
        /// Singleline lets a pair span a newline.
        /// </summary>
        private static readonly Regex Noparse = new Regex(
            @"<noparse>(.*?)</noparse>",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        internal static string RestoreColors(string line)
        {
            if (string.IsNullOrEmpty(line))
            {
                return line;
            }
            try
            {
                // On any regex failure the line is returned unchanged.
                return Noparse.Replace(line, delegate(Match match) { return Sanitize(match.Groups[1].Value); });
            }
            catch (Exception)
            {
                return line;
            }
        }

        // 只还原每行第一段逃逸串（玩家名栏），其余段去掉标签后仍包在 <noparse> 里。
        internal static string RestoreNameColors(string line)
        {
            if (string.IsNullOrEmpty(line))
            {
                return line;
            }
            try
            {
                int block = 0;
                // The block counter is per call. The first <noparse> pair is the name column and
                // is unwrapped with its colours kept. Later pairs are passed through
                // FeedTrim.StripTags and wrapped again, so text from players there is still not
                // parsed as markup.
                return Noparse.Replace(line, delegate(Match match)
                {
                    string name = match.Groups[1].Value;
                    int at = block++;
                    return at == 0 ? Sanitize(name) : "<noparse>" + FeedTrim.StripTags(name) + "</noparse>";
                });
            }
            catch (Exception)
            {
                return line;
            }
        }

        // 只保留 <color=#...> 与配对的 </color>，其余标签去掉，未闭合的颜色在末尾补齐。
        internal static string Sanitize(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            StringBuilder result = new StringBuilder(text.Length);
            int copied = 0;
            int open = 0;
            foreach (Match token in Tokens.Matches(text))
            {
                result.Append(text, copied, token.Index - copied);
                string value = token.Value;
                if (value.StartsWith("<color=#", StringComparison.OrdinalIgnoreCase))
                {
                    result.Append(value);
                    open++;
                }
                else if (string.Equals(value, "</color>", StringComparison.OrdinalIgnoreCase) && open > 0)
                {
                    result.Append("</color>");
                    open--;
                }
                copied = token.Index + token.Length;
            }
            result.Append(text, copied, text.Length - copied);
            // Closes every colour still open so it cannot bleed into whatever the label or line
            // shows after the name.
            while (open-- > 0)
            {
                result.Append("</color>");
            }
            return result.ToString();
        }

        private static readonly Regex Tokens = new Regex(
            @"<color=#[0-9A-Fa-f]{6,8}>|</color>|<[^<>]{1,64}>",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        internal static string StripForCompare(string name)
        {
            return FeedTrim.StripTags(name);
        }

        /// <summary>
        /// True only when the two names are equal once tags are removed and at least one of them
        /// carries a colour tag.
        /// </summary>
        internal static bool IsColorOnly(string first, string second, bool ignoreCase)
        {
            if (string.IsNullOrEmpty(second))
            {
                return false;
            }
            string left = FeedTrim.StripTags(first);
            string right = FeedTrim.StripTags(second);
            if (!string.Equals(left, right, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
            {
                return false;
            }
            return HasColorTag(first) || HasColorTag(second);
        }

        internal static bool HasColorTag(string text)
        {
            return !string.IsNullOrEmpty(text) && text.IndexOf("<color=#", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }

    internal static class RichTextPatches
    {
        internal static void LineOfPostfix(ref string __result)
        {
            __result = RichTextNames.RestoreNameColors(Language.English ? __result : ReportText.Translate(__result));
        }

        /// <summary>
        /// Postfix on the method that returns the report file path. Tags are stripped before
        /// translating, and the file is rewritten whenever the result differs from the original. A
        /// file with tags but no translatable line is therefore still rewritten. Errors are
        /// swallowed so the caller still gets the path.
        /// </summary>
        internal static void ReportPostfix(ref string __result)
        {
            try
            {
                if (string.IsNullOrEmpty(__result) || !File.Exists(__result))
                {
                    return;
                }
                // Reads the file as it is on disk and writes it back as UTF-8 without a BOM.
                string text = File.ReadAllText(__result);
                string translated = ReportText.Translate(FeedTrim.StripTags(text));
                if (translated != text)
                {
                    File.WriteAllText(__result, translated, new UTF8Encoding(false));
                }
            }
            catch (Exception)
            {
            }
        }
    }

    internal static class RichTextUi
    {
        internal static void PlayerListPrefix(object __instance)
        {
            ForEachName(__instance, true);
        }

        internal static void PlayerListPostfix(object __instance)
        {
            ForEachName(__instance, false);
        }

        internal static void ProfilePrefix(object __instance)
        {
            Name(__instance, true);
        }

        internal static void ProfilePostfix(object __instance)
        {
            Name(__instance, false);
        }

        private static void ForEachName(object instance, bool richText)
        {
            try
            {
                FieldInfo field = instance?.GetType().GetField("_rowViews", BindingFlags.NonPublic | BindingFlags.Instance);
                IDictionary rows = field?.GetValue(instance) as IDictionary;
                if (rows == null)
                {
                    return;
                }
                foreach (object view in rows.Values)
                {
                    PropertyInfo property = view?.GetType().GetProperty("Name", BindingFlags.Public | BindingFlags.Instance);
                    TMP_Text label = property?.GetValue(view) as TMP_Text;
                    // Casting to object makes this a plain reference check that bypasses Unity's
                    // overloaded ==. A destroyed label still passes, and any error it raises is
                    // caught below.
                    if ((object)label != null)
                    {
                        Apply(label, richText);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static void Name(object instance, bool richText)
        {
            try
            {
                FieldInfo field = instance?.GetType().GetField("_name", BindingFlags.NonPublic | BindingFlags.Instance);
                TMP_Text label = field?.GetValue(instance) as TMP_Text;
                if ((object)label != null)
                {
                    Apply(label, richText);
                }
            }
            catch (Exception)
            {
            }
        }

        private static void Apply(TMP_Text label, bool richText)
        {
            // The prefix only enables rich text before the original sets the label. The postfix
            // then cleans whatever text the original wrote.
            if (richText)
            {
                label.richText = true;
                return;
            }
            string text = label.text;
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            string safe = RichTextNames.Sanitize(text);
            // Assigns only when Sanitize changed something, so labels that are already clean are
            // not reassigned.
            if (safe != text)
            {
                label.text = safe;
            }
        }
    }

    // 放行非主机客户端正常食用爆炸孢子蘑菇时生成的 VFX_SporeExploExploEdibleSpawn* 两路特效。
    internal static class SporeVfxCompat
    {
        private const string SpawnResource = "RPC_SpawnResourceAtPosition";

        private static readonly HashSet<string> EffectPaths = new HashSet<string>(StringComparer.Ordinal)
        {
            "VFX_SporeExploExploEdibleSpawn",
            "VFX_SporeExploExploEdibleSpawn_NoKnockback",
        };

        private static BepInEx.Logging.ManualLogSource _log;
        private static bool _installed;

        internal static void Apply(Harmony harmony, Assembly mod, BepInEx.Logging.ManualLogSource log)
        {
            if (mod == null || harmony == null)
            {
                return;
            }
            _log = log;
            try
            {
                Type worldAudit = mod.GetType("PeakSentinel.Detection.WorldAudit");
                if (worldAudit == null)
                {
                    log?.LogWarning("特效兼容：找不到 WorldAudit，未接入。");
                    return;
                }
                MethodInfo inspect = worldAudit.GetMethod("Inspect", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (inspect == null)
                {
                    log?.LogWarning("特效兼容：找不到 WorldAudit.Inspect，未接入。");
                    return;
                }
                harmony.Patch(inspect, prefix: new HarmonyMethod(typeof(SporeVfxCompat).GetMethod(nameof(InspectPrefix), BindingFlags.NonPublic | BindingFlags.Static)));
                _installed = true;
                log?.LogInfo("特效兼容：已接入（放行正常食用爆炸孢子蘑菇的客户端 VFX）。");
            }
            catch (Exception exception)
            {
                log?.LogWarning("特效兼容：接入失败：" + exception.Message);
            }
        }

        /// <summary>
        /// Harmony prefix on WorldAudit.Inspect, with __0 as its first argument. Returning false
        /// skips the mod's own check, and the true written to __result becomes Inspect's return
        /// value. Only a call that passes every filter below is let through this way. Anything
        /// else, including an exception, returns true so the original check still runs.
        /// </summary>
        private static bool InspectPrefix(object __0, ref bool __result)
        {
            // Passes everything through unless the patch was installed and the config entry exists
            // and is on.
            if (!_installed || ChinesePlugin.AllowSporeExplosionVfx == null || !ChinesePlugin.AllowSporeExplosionVfx.Value)
            {
                return true;
            }
            try
            {
                string method = Get(__0, "Method") as string;
                if (method == null || !string.Equals(method, SpawnResource, StringComparison.Ordinal))
                {
                    return true;
                }
                Photon.Realtime.Player sender = Get(__0, "Sender") as Photon.Realtime.Player;
                if (sender == null || sender.IsMasterClient)
                {
                    return true;
                }
                object[] arguments = Get(__0, "Arguments") as object[];
                if (arguments == null || arguments.Length == 0)
                {
                    return true;
                }
                string path = arguments[0] as string;
                if (path == null || !EffectPaths.Contains(path))
                {
                    return true;
                }
                // The call reaches here only if it is RPC_SpawnResourceAtPosition, the sender is
                // not the master client, and the first argument is one of the two EffectPaths. The
                // path comparison is ordinal, so any other casing or suffix is still inspected.
                __result = true;
                _log?.LogInfo("[特效兼容] 放行正常孢子爆炸 VFX：" + path);
                return false;
            }
            catch (Exception exception)
            {
                _log?.LogWarning("[特效兼容] 校验失败：" + exception.Message);
                return true;
            }
        }

        private static readonly Dictionary<string, PropertyInfo> Properties = new Dictionary<string, PropertyInfo>(StringComparer.Ordinal);

        private static object Get(object instance, string property)
        {
            if (instance == null)
            {
                return null;
            }
            Type type = instance.GetType();
            // Looked up once per property name and cached. A missing property is cached as null,
            // and Get then returns null.
            if (!Properties.TryGetValue(property, out PropertyInfo info))
            {
                info = type.GetProperty(property, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                Properties[property] = info;
            }
            return info?.GetValue(instance);
        }
    }

    // 跳过 mod 对 Poison 状态的期待，同一物品的其他状态仍照常检查。触发一次只打印一行。
    internal static class PoisonStatusCompat
    {
        private static BepInEx.Logging.ManualLogSource _log;
        private static bool _installed;
        private static bool _logged;

        internal static void Apply(Harmony harmony, Assembly mod, BepInEx.Logging.ManualLogSource log)
        {
            if (mod == null || harmony == null)
            {
                return;
            }
            _log = log;
            try
            {
                Type statusAudit = mod.GetType("PeakSentinel.Detection.StatusAudit");
                if (statusAudit == null)
                {
                    log?.LogWarning("中毒状态兼容：找不到 StatusAudit，未接入。");
                    return;
                }
                MethodInfo expect = statusAudit.GetMethod("Expect", BindingFlags.Instance | BindingFlags.NonPublic);
                if (expect == null)
                {
                    log?.LogWarning("中毒状态兼容：找不到 StatusAudit.Expect，未接入。");
                    return;
                }
                harmony.Patch(
                    expect,
                    new HarmonyMethod(typeof(PoisonStatusCompat).GetMethod(nameof(ExpectPrefix), BindingFlags.NonPublic | BindingFlags.Static)));
                _installed = true;
                log?.LogInfo("中毒状态兼容：已接入（只跳过 Poison 期待，同一物品的其他状态仍检查）。");
            }
            catch (Exception exception)
            {
                log?.LogWarning("中毒状态兼容：接入失败：" + exception.Message);
            }
        }

        /// <summary>
        /// Returning false skips StatusAudit.Expect for Poison only. Every other status, and every
        /// call while the option is off or the patch failed to install, runs the original.
        /// </summary>
        private static bool ExpectPrefix(CharacterAfflictions.STATUSTYPE status)
        {
            if (!_installed || ChinesePlugin.IgnorePoisonStatusLock == null || !ChinesePlugin.IgnorePoisonStatusLock.Value)
            {
                return true;
            }
            if (status != CharacterAfflictions.STATUSTYPE.Poison)
            {
                return true;
            }
            // _logged is static and never reset, so this line is printed once per game session,
            // not once per skipped call.
            if (!_logged)
            {
                _logged = true;
                _log?.LogInfo("[中毒状态兼容] 跳过 Poison 状态期待（同一物品的其他状态仍检查）");
            }
            return false;
        }
    }
}
