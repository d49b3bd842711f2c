/*
 * Shapes the connection log panel by hooking its add step and its RebuildString. Prefix can
 * suppress sentinel lines, and Postfix merges a repeated sentinel line into a single line with a "
 * ×N" count. RebuildPostfix then rewrites the panel text through FeedTrim to limit, filter and
 * resize sentinel lines. Repeats keeps a per-text count and last-seen time inside a 30-second
 * window, and _last holds the most recent log instance so that Refresh can rebuild it on demand.
 * The log type and its members are found by reflection and stay null if absent.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace PeakSentinel.Chinese
{
    /// <summary>
    ///     控制哨兵面板的行数、单行字号和重复合并。面板是 PlayerConnectionLog：
    ///     新行追加到 currentLog，再由 RebuildString 拼成文本。这里在重建后按配置
    ///     只留最后 N 条哨兵行，由 ChinesePlugin 把 N 绑到配置项。
    /// </summary>
    internal static class FeedControl
    {
        /// <summary>
        /// Starts with the invisible separator U+2063 but still contains the sentinel marker, so
        /// IsSentinel counts a hidden line while IsVisible rejects it.
        /// </summary>
        private const string HiddenMark = "\u2063[哨兵]";
        private const float RepeatWindow = 30f;

        private static readonly string[] Markers = { "[哨兵]", "[Sentinel]" };
        /// <summary>
        /// Matches two spaces, "×" and digits at the very end of a line, exactly the suffix that
        /// Postfix appends.
        /// </summary>
        private static readonly Regex RepeatSuffix = new Regex("  ×\\d+$", RegexOptions.Compiled);

        /// <summary>
        /// Looked up by name in the assembly that contains FontFallbackSwapper. If it is not found,
        /// every member below is null and the methods that use them back off.
        /// </summary>
        internal static readonly Type LogType = typeof(FontFallbackSwapper).Assembly.GetType("PlayerConnectionLog");
        internal static readonly FieldInfo TextField = LogType?.GetField("text", BindingFlags.Instance | BindingFlags.Public);
        private static readonly FieldInfo LogField = LogType?.GetField("currentLog", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo RebuildMethod = LogType?.GetMethod("RebuildString", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Last log instance seen by Prefix or RebuildPostfix; Refresh uses it.
        /// </summary>
        private static object _last;
        /// <summary>
        /// Keyed by line text with any repeat suffix removed.
        /// </summary>
        private static readonly Dictionary<string, RepeatState> Repeats = new Dictionary<string, RepeatState>();

        private struct RepeatState
        {
            internal int Count;
            internal float Time;
        }

        internal static int Max
        {
            // Defaults to 3 when the config entry is absent and is clamped, so 0 becomes 1 and 50
            // becomes 20.
            get { return Mathf.Clamp(ChinesePlugin.MaxNotifications == null ? 3 : ChinesePlugin.MaxNotifications.Value, 1, 20); }
        }

        /// <summary>
        ///     哨兵写进面板的行带「[哨兵]」或「[Sentinel]」标记。
        /// </summary>
        internal static bool IsSentinel(string line)
        {
            if (string.IsNullOrEmpty(line))
                return false;

            foreach (var marker in Markers)
            {
                if (line.IndexOf(marker, StringComparison.Ordinal) >= 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        ///     关闭显示时，哨兵行一条都不写进面板。
        /// </summary>
        internal static bool Prefix(string s, object __instance)
        {
            if (!IsSentinel(s))
                return true;

            _last = __instance;

            // Returning false makes Harmony skip the original add, so the line never enters
            // currentLog; a missing config entry counts as enabled.
            return ChinesePlugin.Notifications == null || ChinesePlugin.Notifications.Value;
        }

        /// <summary>
        ///     原方法返回后 currentLog 里已经有新行，从这里合并并重建。
        /// </summary>
        internal static void Postfix(string s, object __instance)
        {
            // && binds tighter than ||, so this returns for non-sentinel lines or when
            // notifications are explicitly turned off.
            if (!IsSentinel(s) || ChinesePlugin.Notifications != null && !ChinesePlugin.Notifications.Value)
                return;

            try
            {
                var log = LogOf(__instance);

                if (log == null || log.Count == 0)
                    return;

                var baseText = FeedTrim.BaseOf(s, RepeatSuffix);
                var last = log.Count - 1;

                // Merging happens only when the newest entry is this same sentinel text, ignoring
                // its count suffix.
                if (!IsSentinel(log[last]) || FeedTrim.BaseOf(log[last], RepeatSuffix) != baseText)
                    return;

                var count = NextCount(baseText);

                // A first occurrence, or one after the window has lapsed, stays as the plain line.
                if (count <= 1)
                    return;

                // 同一条提示在 30 秒内重复时，把上一条同样的行藏起来，只留带计数的最新一行。
                for (var i = last - 1; i >= 0; i--)
                {
                    if (!IsSentinel(log[i]) || IsHidden(log[i]) || FeedTrim.BaseOf(log[i], RepeatSuffix) != baseText)
                        continue;

                    // Overwriting instead of removing keeps the indices and the list length stable
                    // while iterating.
                    log[i] = HiddenMark;
                    break;
                }

                log[last] = baseText + "  ×" + count.ToString();
                // Rebuilding regenerates the text, which in turn runs RebuildPostfix and so Apply.
                Rebuild(__instance);
            }
            catch (Exception)
            {
                // 面板整形失败就保持游戏原样，联机通知不能因此漏掉。
            }
        }

        internal static void RebuildPostfix(object __instance)
        {
            if (__instance == null)
                return;

            _last = __instance;
            Apply(__instance);
        }

        internal static void Refresh()
        {
            // Does nothing until some log instance has been seen; otherwise it re-runs
            // RebuildString so that Apply picks up the current settings.
            var feed = _last;

            if (feed == null)
                return;

            try
            {
                RebuildMethod?.Invoke(feed, null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hidden repeat lines are never visible. Each kind is otherwise governed by its own
        /// toggle, and a missing toggle counts as shown.
        /// </summary>
        internal static bool IsVisible(string line)
        {
            if (IsHidden(line))
                return false;

            switch (FeedTrim.KindOf(line))
            {
                case FeedTrim.FeedKind.Cheat:
                    return ChinesePlugin.ShowCheat == null || ChinesePlugin.ShowCheat.Value;
                case FeedTrim.FeedKind.Suspicious:
                    return ChinesePlugin.ShowSuspicious == null || ChinesePlugin.ShowSuspicious.Value;
                case FeedTrim.FeedKind.Fix:
                    return ChinesePlugin.ShowFix == null || ChinesePlugin.ShowFix.Value;
                default:
                    return ChinesePlugin.ShowNotice == null || ChinesePlugin.ShowNotice.Value;
            }
        }

        private static bool IsHidden(string line)
        {
            return !string.IsNullOrEmpty(line) && line.IndexOf(HiddenMark, StringComparison.Ordinal) >= 0;
        }

        private static int NextCount(string baseText)
        {
            // Unscaled time keeps the repeat window independent of time scale.
            var now = Time.unscaledTime;

            // The window is measured from the latest occurrence, so a line repeating every 20
            // seconds keeps counting up indefinitely.
            if (Repeats.TryGetValue(baseText, out var state) && now - state.Time <= RepeatWindow)
            {
                state.Count++;
                state.Time = now;
                Repeats[baseText] = state;
                return state.Count;
            }

            Repeats[baseText] = new RepeatState { Count = 1, Time = now };
            Prune(now);
            return 1;
        }

        private static void Prune(float now)
        {
            // Cleanup starts only at 256 entries and removes only stale ones, so the table can
            // stay above 256 while all of its entries are fresh.
            if (Repeats.Count < 256)
                return;

            var stale = new List<string>();

            foreach (var kv in Repeats)
            {
                if (now - kv.Value.Time > RepeatWindow)
                    stale.Add(kv.Key);
            }

            foreach (var key in stale)
                Repeats.Remove(key);
        }

        private static void Apply(object feed)
        {
            try
            {
                if (TextField == null || !(TextField.GetValue(feed) is TextMeshProUGUI text))
                    return;

                var value = text.text;

                if (string.IsNullOrEmpty(value))
                    return;

                // With notifications off the limit is 0, so Filter drops every visible sentinel
                // line as well.
                var max = ChinesePlugin.Notifications != null && !ChinesePlugin.Notifications.Value ? 0 : Max;
                var limited = FeedTrim.Filter(value, max, IsSentinel, IsVisible);
                var size = ChinesePlugin.FontSize == null ? 0 : ChinesePlugin.FontSize.Value;
                // A size of 0 leaves the lines unwrapped; larger sizes are capped at 48.
                var sized = FeedTrim.Resize(limited, Mathf.Clamp(size, 0, 48), IsSentinel);

                // The text is assigned only when it actually differs, so an unchanged result
                // causes no text update.
                if (!string.Equals(sized, value, StringComparison.Ordinal))
                    text.text = sized;
            }
            catch (Exception)
            {
            }
        }

        private static List<string> LogOf(object feed)
        {
            if (feed == null || LogField == null)
                return null;

            // Yields null when the field holds something other than a List<string>.
            return LogField.GetValue(feed) as List<string>;
        }

        private static void Rebuild(object feed)
        {
            try
            {
                RebuildMethod?.Invoke(feed, null);
            }
            catch (Exception)
            {
            }
        }
    }
}
