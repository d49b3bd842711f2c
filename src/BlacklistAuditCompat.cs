/*
 * Hooks the main mod's spawn audit so that objects spawned from nothing are removed when they
 * carry an Item whose name is on the custom blacklist. Apply finds the audit's ReportSpawn method
 * by reflection and adds ReportSpawnPrefix to it. Apply also stores the logger that the prefix
 * later uses. When a player passes ModAccess.Spares, the prefix only posts a notice and the
 * original audit is skipped. In every other case the original runs, including when an exception
 * occurs.
 */
using System;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using PeakSentinel.Chinese;
using Photon.Realtime;
using UnityEngine;

namespace PeakSentinel.Chinese
{
    // 自选黑名单的“移除”动作：接入原版凭空生成审计，命中黑名单的物品标记为移除。
    internal static class BlacklistAuditCompat
    {
        private static ManualLogSource _log;
        internal static void Apply(Harmony harmony, Assembly mod, ManualLogSource log)
        {
            if (mod == null || harmony == null) return;
            _log = log;
            try
            {
                // The lookup requires the exact parameter list (Player, GameObject, bool, string);
                // a missing type or overload yields null, which the next line logs before
                // returning without patching.
                MethodInfo target = mod.GetType("PeakSentinel.Detection.InstantiateAudit")?.GetMethod("ReportSpawn",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null,
                    new Type[] { typeof(Photon.Realtime.Player), typeof(GameObject), typeof(bool), typeof(string) }, null);
                if (target == null) { log?.LogWarning("自选黑名单：找不到 InstantiateAudit.ReportSpawn，生成移除未接入。"); return; }
                harmony.Patch(target, prefix: new HarmonyMethod(typeof(BlacklistAuditCompat).GetMethod("ReportSpawnPrefix",
                    BindingFlags.NonPublic | BindingFlags.Static)));
                log?.LogInfo("自选黑名单：已接入原版凭空生成移除。");
            }
            catch (Exception exception) { log?.LogWarning("自选黑名单：生成移除接入失败：" + exception.Message); }
        }
        /// <summary>
        /// Harmony binds prefix parameters by name, so creator, created and remove must match
        /// ReportSpawn's parameter names; because remove is by ref, assigning it changes the value
        /// the original method receives.
        /// </summary>
        private static bool ReportSpawnPrefix(Photon.Realtime.Player creator, GameObject created, ref bool remove)
        {
            try
            {
                if (created == null || creator == null) return true;
                Item item;
                // Returning true lets ReportSpawn run untouched when the blacklist is off, the
                // object has no Item, or the item's name is not listed.
                if (!ItemBlacklist.Enabled || !created.TryGetComponent(out item) || !ItemBlacklist.Contains(item.name)) return true;
                string label = ItemBlacklist.DisplayName(item.name);
                if (ModAccess.Spares(creator))
                {
                    // 受信任的玩家：只提示放行，跳过原版审计
                    ModAccess.Notice(creator, Language.T("白名单放行：自选黑名单：", "Whitelisted: custom blacklist: ") + label);
                    return false;
                }
                _log?.LogInfo("[自选黑名单] 移除凭空生成：" + label);
                // The flag is set and true is returned, so the original audit still runs and
                // handles the removal itself.
                remove = true;
                return true;
            }
            catch (Exception exception) { _log?.LogWarning("自选黑名单：生成移除校验失败：" + exception.Message); return true; }
        }
    }
}
