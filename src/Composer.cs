/*
 * Turns fixed English finding phrases into Chinese. It tries anchored regular expressions in a set
 * order and substitutes the captured names into Chinese templates. Text that matches no pattern is
 * returned unchanged. WhereTo and ReasonAgainst do the same for result phrases by prefix.
 */
using System;
using System.Text.RegularExpressions;

namespace PeakSentinel.Chinese
{
    internal static class Composer
    {
        /// <summary>
        /// TakenBack must be tried before TookHost, because TookHost's (.+) would also match "took
        /// the host from P, taken back" and capture "P, taken back" as the name.
        /// </summary>
        private static readonly Regex TakenBack = new Regex("^took the host from (.+), taken back$", RegexOptions.Compiled);
        private static readonly Regex TookHost = new Regex("^took the host from (.+)$", RegexOptions.Compiled);
        private static readonly Regex Takeover = new Regex("^tried to take control of the character of (.+)$", RegexOptions.Compiled);
        private static readonly Regex Balloon = new Regex("^tied a balloon onto (.+)$", RegexOptions.Compiled);
        /// <summary>
        /// The first group is greedy, so if the text holds "' with an item of " more than once, the
        /// split falls at the last occurrence.
        /// </summary>
        private static readonly Regex Built = new Regex("^built '(.+)' with an item of (.+)$", RegexOptions.Compiled);
        private static readonly Regex Zombified = new Regex("^zombified (.+)$", RegexOptions.Compiled);
        private static readonly Regex Exploded = new Regex("^set off an explosion on (.+)$", RegexOptions.Compiled);
        private static readonly Regex Pickup = new Regex("^forced an item pickup on (.+)$", RegexOptions.Compiled);
        private static readonly Regex Spawned = new Regex("^spawned '(.+)' into the hands of (.+)$", RegexOptions.Compiled);

        internal static string Translate(string action)
        {
            // Null and empty input are returned as given.
            if (string.IsNullOrEmpty(action)) return action;
            Match match;
            if ((match = TakenBack.Match(action)).Success)
                return "从" + match.Groups[1].Value + "手中夺走了房主，已夺回";
            if ((match = TookHost.Match(action)).Success)
                return "从" + match.Groups[1].Value + "手中夺走了房主";
            if ((match = Takeover.Match(action)).Success)
                return "试图控制 " + match.Groups[1].Value + " 的角色";
            if ((match = Balloon.Match(action)).Success)
                return "把气球绑到了 " + match.Groups[1].Value + " 身上";
            // Example: "built 'X' with an item of P" becomes 建造了“X”，用的是 P 的物品.
            if ((match = Built.Match(action)).Success)
                return "建造了“" + match.Groups[1].Value + "”，用的是 " + match.Groups[2].Value + " 的物品";
            if ((match = Zombified.Match(action)).Success)
                return "把 " + match.Groups[1].Value + " 变成了僵尸";
            if ((match = Exploded.Match(action)).Success)
                return "在 " + match.Groups[1].Value + " 身上引发了爆炸";
            if ((match = Pickup.Match(action)).Success)
                return "强制 " + match.Groups[1].Value + " 拾取了物品";
            if ((match = Spawned.Match(action)).Success)
                return "把“" + match.Groups[1].Value + "”刷到了 " + match.Groups[2].Value + " 的手里";
            // No pattern matched, so the English text passes through unchanged.
            return action;
        }

        internal static string WhereTo(string result)
        {
            if (string.IsNullOrEmpty(result)) return result;
            // Example: "next to P" becomes "到 P 旁边" and "to P" becomes "到 P"; any other prefix is
            // left alone.
            if (result.StartsWith("next to ", StringComparison.Ordinal)) return "到 " + result.Substring("next to ".Length) + " 旁边";
            if (result.StartsWith("to ", StringComparison.Ordinal)) return "到 " + result.Substring("to ".Length);
            return result;
        }

        internal static string ReasonAgainst(string result)
        {
            if (string.IsNullOrEmpty(result)) return result;
            // Example: "in the name of P" becomes "冒用 P 的名义"; other text is returned unchanged.
            if (result.StartsWith("in the name of ", StringComparison.Ordinal)) return "冒用 " + result.Substring("in the name of ".Length) + " 的名义";
            return result;
        }
    }
}
