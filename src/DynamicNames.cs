/*
 * Replaces English status names that appear as whole words in notification text with their Chinese
 * names. It does this in one pass of a compiled regex built from the keys of the name table. Null
 * or empty text, and any exception during the replacement, give back the input unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PeakSentinel.Chinese
{
    /// <summary>
    ///     把通知句里的英文状态名替换成中文。
    /// </summary>
    internal static class DynamicNames
    {
        internal static string Localize(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            try
            {
                // Every match is one of the table keys, so the lookup normally succeeds; the
                // fallback keeps the match as written.
                return Pattern.Replace(text, match =>
                {
                    return Names.TryGetValue(match.Value, out var zh) ? zh : match.Value;
                });
            }
            catch (Exception)
            {
                return text;
            }
        }

        /// <summary>
        /// Must stay above Pattern, because static initializers run in textual order and Pattern
        /// reads Names.Keys. Keys are joined into the regex unescaped, so they must contain no
        /// regex metacharacters. The word boundaries keep "Hunger" from matching inside "NoHunger",
        /// because the "o" before the "H" is a word character.
        /// </summary>
        private static readonly Dictionary<string, string> Names = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            {"Injury", "受伤"},
            {"Hunger", "饥饿"},
            {"Cold", "寒冷"},
            {"Poison", "中毒"},
            {"Crab", "螃蟹"},
            {"Curse", "诅咒"},
            {"Drowsy", "困倦"},
            {"Weight", "负重"},
            {"Hot", "炎热"},
            {"Thorns", "荆棘"},
            {"Spores", "孢子"},
            {"Web", "蛛网"},
            {"Arrow", "箭伤"},
            {"Petrify", "石化"},
            {"FlyTrap", "捕蝇草"},
            {"Invincibility", "无敌"},
            {"BingBongShield", "Bing Bong 护盾"},
            {"InfiniteStamina", "无限体力"},
            {"NoHunger", "不饿"},
            {"FasterBoi", "加速"},
            {"Glowing", "发光"},
            {"Chaos", "混乱"},
            {"Exhausted", "力竭"},
            {"Blind", "失明"},
            {"Numb", "麻木"},
        };

        // 只匹配整词，避免把「Injury」截进别的英文单词里。
        private static readonly Regex Pattern = new Regex(
            @"\b(" + string.Join("|", Names.Keys) + @")\b",
            RegexOptions.Compiled);
    }
}
