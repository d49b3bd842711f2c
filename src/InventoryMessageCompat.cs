/*
 * Hooks a Harmony prefix onto HandGuard.Inspect, found by reflection in the loaded mod assembly
 * when Apply runs. For each inspected call, the prefix reads the call's Method and Sender
 * properties. Only a SyncInventoryRPC sent by the master client is answered here. Every other
 * call, and any failure while reading, falls through to Inspect unchanged.
 */
using System;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;

namespace PeakSentinel.Chinese
{
    // 主机自己会同步背包：主机发来的 SyncInventoryRPC 不算强制塞物品，其余仍由 HandGuard 判定。
    internal static class InventoryMessageCompat
    {
        /// <summary>
        /// Static because the Harmony prefix is static and has no other way to reach the logger;
        /// Apply sets it.
        /// </summary>
        private static ManualLogSource _log;

        internal static void Apply(Harmony harmony, Assembly mod, ManualLogSource log)
        {
            if (mod == null || harmony == null) return;
            _log = log;
            try
            {
                MethodInfo inspect = mod.GetType("PeakSentinel.Protection.HandGuard")?.GetMethod("Inspect",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (inspect == null) { log?.LogWarning("背包同步兼容：找不到 HandGuard.Inspect，未接入。"); return; }
                harmony.Patch(inspect, prefix: new HarmonyMethod(typeof(InventoryMessageCompat).GetMethod(nameof(InspectPrefix),
                    BindingFlags.NonPublic | BindingFlags.Static)));
                log?.LogInfo("背包同步兼容：已接入（放行主机的背包同步）。");
            }
            catch (Exception exception) { log?.LogWarning("背包同步兼容：接入失败：" + exception.Message); }
        }

        private static bool InspectPrefix(object __0, ref bool __result)
        {
            try
            {
                Type type = __0?.GetType();
                // __0 is Inspect's first argument, bound by position. The ordinal compare means
                // any other method name, or a missing Method property, returns true and lets
                // Inspect run.
                if (!string.Equals(type?.GetProperty("Method")?.GetValue(__0) as string, "SyncInventoryRPC", StringComparison.Ordinal)) return true;
                if (!(type.GetProperty("Sender")?.GetValue(__0) is Photon.Realtime.Player sender) || !sender.IsMasterClient) return true;
                _log?.LogInfo("[背包同步兼容] 放行主机的背包同步");
                __result = true;
                // Returning false skips Inspect, so the true set above becomes its return value.
                return false;
            }
            catch (Exception exception) { _log?.LogWarning("[背包同步兼容] 校验失败：" + exception.Message); return true; }
        }
    }
}
