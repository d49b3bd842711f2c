/*
 * Contains the pure string logic for the sentinel panel and touches only lines the caller's
 * predicate marks as sentinel. Text is handled as lines split on '\n'. Filter drops hidden lines
 * and the earliest visible ones beyond the limit. KindOf grades a line by the outermost closed
 * color tag, BaseOf removes the repeat suffix, and Resize wraps sentinel lines in a size tag.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PeakSentinel.Chinese
{
    /// <summary>
    ///     哨兵面板整形的纯逻辑，单独放一个文件，不依赖游戏类型。
    ///     这里只管哨兵写进面板的行，其它行一律不碰。
    /// </summary>
    internal static class FeedTrim
    {
        internal enum FeedKind
        {
            Cheat,
            Suspicious,
            Fix,
            Notice
        }

        /// <summary>
        /// Group 1 captures 6 to 8 hex digits only for opening tags; closing tags leave it
        /// unmatched.
        /// </summary>
        private static readonly Regex ColorToken = new Regex(
            "<color=#([0-9A-Fa-f]{6,8})>|</color>",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Counts the lines for which the predicate returns true.
        /// </summary>
        internal static int Count(IEnumerable<string> lines, Func<string, bool> matches)
        {
            var count = 0;

            foreach (var line in lines)
            {
                if (matches(line))
                    count++;
            }

            return count;
        }

        /// <summary>
        ///     丢掉多余哨兵行。最多保留 <paramref name="max" /> 条；
        ///     隐藏的级别一律不占名额，否则数量会被它们吃掉。
        /// </summary>
        internal static string Filter(string text, int max, Func<string, bool> isSentinel, Func<string, bool> isVisible)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var lines = text.Split('\n');
            var sentinel = 0;
            var hidden = 0;

            foreach (var line in lines)
            {
                if (!isSentinel(line))
                    continue;

                if (isVisible(line))
                    sentinel++;
                else
                    hidden++;
            }

            // Can be negative when there are fewer visible lines than the limit.
            var drop = sentinel - max;

            // With nothing to drop and nothing hidden, the original string is returned untouched.
            if (drop <= 0 && hidden == 0)
                return text;

            var kept = new List<string>(lines.Length);

            foreach (var line in lines)
            {
                if (isSentinel(line))
                {
                    if (!isVisible(line))
                        continue;

                    // Drops are taken from the top, so with 5 visible sentinel lines and a limit
                    // of 3, the first two in the text are removed.
                    if (drop > 0)
                    {
                        drop--;
                        continue;
                    }
                }

                kept.Add(line);
            }

            return string.Join("\n", kept);
        }

        /// <summary>
        ///     句子带最外一层 <c>&lt;color=#RRGGBB&gt;</c>，由颜色判级。
        ///     内层可能压更深的颜色，所以取最后闭合的最外层。无色的行落到 Notice。
        /// </summary>
        internal static FeedKind KindOf(string line)
        {
            if (string.IsNullOrEmpty(line))
                return FeedKind.Notice;

            var stack = new Stack<string>();
            string outer = null;

            // For "<color=#FF6060>a<color=#70DC70>b</color></color>", the first close pops 70DC70
            // and the last pops FF6060, so the outer color is FF6060. An opening tag that is never
            // closed never sets outer.
            foreach (Match token in ColorToken.Matches(line))
            {
                if (token.Groups[1].Success)
                {
                    stack.Push(token.Groups[1].Value);
                    continue;
                }

                if (stack.Count > 0)
                    outer = stack.Pop();
            }

            // Only an exact six-digit match counts, so an eight-digit color such as FF6060FF falls
            // through to Notice.
            if (string.Equals(outer, "FF6060", StringComparison.OrdinalIgnoreCase))
                return FeedKind.Cheat;

            if (string.Equals(outer, "FFA040", StringComparison.OrdinalIgnoreCase))
                return FeedKind.Suspicious;

            if (string.Equals(outer, "70DC70", StringComparison.OrdinalIgnoreCase))
                return FeedKind.Fix;

            return FeedKind.Notice;
        }

        /// <summary>
        ///     去掉行尾的重复计数后缀 <c>  ×N</c>；没有后缀时返回原文。
        /// </summary>
        internal static string BaseOf(string line, Regex repeatSuffix)
        {
            // The regex is supplied by the caller; with FeedControl's regex only a suffix at the
            // end of the line is removed.
            return string.IsNullOrEmpty(line) ? line : repeatSuffix.Replace(line, string.Empty);
        }

        internal static string StripTags(string text)
        {
            // Removes every span from "<" to the next ">", whether or not it is a real tag.
            return string.IsNullOrEmpty(text) ? text : Regex.Replace(text, "<[^>]+>", string.Empty);
        }

        /// <summary>
        ///     把哨兵行包进 <c>&lt;size=N&gt;</c>，TMP 富文本直接生效。
        /// </summary>
        internal static string Resize(string text, int size, Func<string, bool> isSentinel)
        {
            if (size <= 0 || string.IsNullOrEmpty(text))
                return text;

            var lines = text.Split('\n');

            for (var i = 0; i < lines.Length; i++)
            {
                if (!isSentinel(lines[i]))
                    continue;

                // With a size of 20 a line becomes "<size=20>line</size>". Hidden repeat lines are
                // wrapped too, because they still count as sentinel lines.
                lines[i] = "<size=" + size.ToString() + ">" + lines[i] + "</size>";
            }

            return string.Join("\n", lines);
        }
    }
}
