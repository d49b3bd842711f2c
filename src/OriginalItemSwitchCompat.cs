/*
 * Puts a first-priority prefix on InstantiateAudit.ReportSpawn that can only clear its remove
 * argument, never set it. The original method always still runs, with remove forced to false
 * whenever ItemSpawnGuard.OriginalBlockingEnabled is off.
 */
using System;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace PeakSentinel.Chinese
{
    // 原版凭空生成的移除跟随原版 F6 物品页“拦截作弊物品刷出”开关：开关关闭时不移除。
    // 先于 BlacklistAuditCompat 运行，黑名单物品仍会被它标记为移除。
    internal static class OriginalItemSwitchCompat
    {
        internal static void Apply(Harmony harmony, Assembly mod, ManualLogSource log)
        {
            if (mod == null || harmony == null) return;
            try
            {
                // The exact parameter list selects the single ReportSpawn overload taking Player,
                // GameObject, bool and string.
                MethodInfo target = mod.GetType("PeakSentinel.Detection.InstantiateAudit")?.GetMethod("ReportSpawn",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null,
                    new Type[] { typeof(Photon.Realtime.Player), typeof(GameObject), typeof(bool), typeof(string) }, null);
                if (target == null) { log?.LogWarning("原版物品开关：找不到 InstantiateAudit.ReportSpawn，未接入。"); return; }
                harmony.Patch(target, prefix: new HarmonyMethod(typeof(OriginalItemSwitchCompat).GetMethod(nameof(ReportSpawnPrefix),
                    BindingFlags.NonPublic | BindingFlags.Static)) { priority = Priority.First });
                log?.LogInfo("原版物品开关：已接入（凭空生成的移除跟随“拦截作弊物品刷出”）。");
            }
            catch (Exception exception) { log?.LogWarning("原版物品开关：接入失败：" + exception.Message); }
        }

        /// <summary>
        /// remove is bound by name. With the switch off, a call with remove true proceeds with
        /// false; with it on, the value is left as passed.
        /// </summary>
        private static void ReportSpawnPrefix(ref bool remove)
        {
            if (!ItemSpawnGuard.OriginalBlockingEnabled) remove = false;
        }
    }
}
