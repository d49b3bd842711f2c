/*
 * Posts one notice per player whose nickname contains a color tag, remembering players by
 * ActorNumber so each is reported only once.
 */
using System.Collections.Generic;
using PeakSentinel.Chinese;
using HarmonyLib;
using Photon.Realtime;
using PeakSentinel;

namespace PeakSentinel.Chinese
{
    // 彩色名字说明：名字带颜色标签的玩家按 ActorNumber 去重，每人只提示一次。
    internal static class ColorNameNotices
    {
        /// <summary>
        /// ActorNumbers are added and never removed in this class.
        /// </summary>
        private static readonly HashSet<int> Seen = new HashSet<int>();

        internal static void CheckPrefix(Photon.Realtime.Player player)
        {
            if (player == null || !RichTextNames.HasColorTag(player.NickName))
            {
                return;
            }
            // HashSet.Add returns false for an ActorNumber already seen, which suppresses repeat
            // notices.
            if (!Seen.Add(player.ActorNumber))
            {
                return;
            }
            ModAccess.Notice(player, Language.T("检测到彩色名字（MyColoredName）：颜色变化不算改名或冒充", "Colored name detected (MyColoredName): color changes are not renaming or impersonation"));
        }
    }
}
