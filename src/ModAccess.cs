/*
 * Wraps reflective access to the loaded mod behind typed helpers. Nothing is cached: every read of
 * ModAssembly or Report repeats the lookup. Spares reads the report's trust set. Notice, Flag and
 * Suspect all funnel into Add with fixed kind and category names, which are turned into the mod's
 * enum values at call time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;

namespace PeakSentinel.Chinese
{
    // 通过反射接入原版哨兵：程序集来自 Chainloader，报告来自 SentinelHooks.Report。
    // 任何失败都按原版不在处理，不抛出。
    internal static class ModAccess
    {
        private const string Guid = "peaksentinel";
        private const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        internal static Assembly ModAssembly
        {
            get
            {
                try
                {
                    // Null when the plugin is not registered or has no instance yet.
                    return Chainloader.PluginInfos.TryGetValue(Guid, out var info) && info != null && info.Instance != null
                        ? info.Instance.GetType().Assembly
                        : null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        internal static object Report
        {
            get
            {
                try
                {
                    return ModAssembly?.GetType("PeakSentinel.Patches.SentinelHooks")?.GetProperty("Report", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        // 原版信任名单（Report.Trust._trusted）里有这个 UserId。
        internal static bool Spares(Photon.Realtime.Player player)
        {
            try
            {
                if (player == null || string.IsNullOrEmpty(player.UserId)) return false;
                object report = Report;
                object trust = report?.GetType().GetProperty("Trust", AllInstance)?.GetValue(report);
                // A missing member anywhere along the chain, or a field of another type, gives
                // null and so false.
                var trusted = trust?.GetType().GetField("_trusted", AllInstance)?.GetValue(trust) as HashSet<string>;
                return trusted != null && trusted.Contains(player.UserId);
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal static void Notice(Photon.Realtime.Player player, string text)
        {
            Add(player, "Notice", "Other", text);
        }

        internal static void Flag(Photon.Realtime.Player player, string action, bool blocked)
        {
            // blocked picks the kind name. Flag(p, a, true) records "Blocked" and false records
            // "Cheat", both under "Items".
            Add(player, blocked ? "Blocked" : "Cheat", "Items", action);
        }

        internal static void Suspect(Photon.Realtime.Player player, string action)
        {
            Add(player, "Suspicious", "Items", action);
        }

        internal static string PlainName(Photon.Realtime.Player player)
        {
            // NickName may carry rich-text tags; stripping them keeps log lines plain.
            return player == null ? "?" : FeedTrim.StripTags(player.NickName);
        }

        // 经原版 Report.Add 记一条发现，这样它会进入游戏内通知、日志页和导出报告。
        private static void Add(Photon.Realtime.Player player, string kind, string category, string action)
        {
            try
            {
                object report = Report;
                // Picks the first instance method named Add with five parameters, whatever their
                // types.
                MethodInfo add = report?.GetType().GetMethods(AllInstance)
                    .FirstOrDefault(method => method.Name == "Add" && method.GetParameters().Length == 5);
                if (add == null) return;
                ParameterInfo[] parameters = add.GetParameters();
                // Arguments go in the order player, kind, category, action, then an empty fifth
                // string. Kind and category are parsed by name into each parameter's own enum
                // type, and an unknown name throws into the catch below.
                add.Invoke(report, new object[]
                {
                    player,
                    Enum.Parse(parameters[1].ParameterType, kind),
                    Enum.Parse(parameters[2].ParameterType, category),
                    action,
                    string.Empty
                });
            }
            catch (Exception exception)
            {
                ChinesePlugin.Log?.LogWarning("汉化：无法写入哨兵报告：" + exception.Message);
            }
        }
    }
}
