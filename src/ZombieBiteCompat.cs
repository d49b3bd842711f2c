/*
 * Places a first-priority prefix on VictimGuard.Refuse that acts only for the zombify tag. It
 * searches all Character objects for the one whose PhotonView is owned by the culprit. If that
 * character is a zombie, the prefix logs the bite and skips Refuse with a true result.
 */
using System;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Chinese
{
    // 僵尸咬人是游戏本身的机制：罪魁自己的角色已是僵尸时，放行 VictimGuard 的僵尸化判定，只记日志不报告。
    internal static class ZombieBiteCompat
    {
        /// <summary>
        /// Compared ordinally against Refuse's tag argument, so it must equal the tag string passed
        /// to Refuse character for character.
        /// </summary>
        private const string ZombifyTag = "僵尸化或石化其他玩家";
        private static ManualLogSource _log;

        internal static void Apply(Harmony harmony, Assembly mod, ManualLogSource log)
        {
            if (mod == null || harmony == null) return;
            _log = log;
            try
            {
                MethodInfo refuse = mod.GetType("PeakSentinel.Protection.VictimGuard")?.GetMethod("Refuse",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (refuse == null) { log?.LogWarning("僵尸咬人兼容：找不到 VictimGuard.Refuse，未接入。"); return; }
                harmony.Patch(refuse, prefix: new HarmonyMethod(typeof(ZombieBiteCompat).GetMethod(nameof(RefusePrefix),
                    BindingFlags.NonPublic | BindingFlags.Static)) { priority = Priority.First });
                log?.LogInfo("僵尸咬人兼容：已接入（僵尸玩家的咬人不再报告为僵尸化他人）。");
            }
            catch (Exception exception) { log?.LogWarning("僵尸咬人兼容：接入失败：" + exception.Message); }
        }

        /// <summary>
        /// Returning false with __result true accepts the call; every other case, and every failure,
        /// is left to VictimGuard.
        /// </summary>
        private static bool RefusePrefix(Photon.Realtime.Player culprit, string tag, ref bool __result)
        {
            try
            {
                if (culprit == null || !string.Equals(tag, ZombifyTag, StringComparison.Ordinal)) return true;
                // FindObjectsOfTypeAll also returns inactive objects, so a disabled character can
                // still match; the first owner match decides.
                foreach (Character character in Resources.FindObjectsOfTypeAll<Character>())
                {
                    PhotonView view = character == null ? null : character.GetComponent<PhotonView>();
                    if (view == null || view.Owner == null || view.Owner.ActorNumber != culprit.ActorNumber) continue;
                    // The culprit's character is not a zombie, so Refuse runs as usual.
                    if (!character.isZombie) return true;
                    _log?.LogInfo("[僵尸咬人兼容] 放行僵尸玩家的咬人：" + ModAccess.PlainName(culprit));
                    __result = true;
                    return false;
                }
                // No character owned by the culprit was found, so Refuse decides.
                return true;
            }
            catch (Exception exception) { _log?.LogWarning("[僵尸咬人兼容] 校验失败：" + exception.Message); return true; }
        }
    }
}
