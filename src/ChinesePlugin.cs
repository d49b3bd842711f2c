using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using PeakSentinel;

namespace PeakSentinel.Chinese
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency("peaksentinel", BepInDependency.DependencyFlags.HardDependency)]
    public sealed class ChinesePlugin : BaseUnityPlugin
    {
        public const string Guid = "peaksentinel.enhance.chinese";
        public const string Name = "Peak Sentinel Enhance Chinese";
        public const string Version = "1.2";
        public const string TargetPeakSentinelVersion = "1.1.6";

        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> Notifications;
        internal static ConfigEntry<int> MaxNotifications;
        internal static ConfigEntry<int> FontSize;
        internal static ConfigEntry<bool> ShowCheat;
        internal static ConfigEntry<bool> ShowSuspicious;
        internal static ConfigEntry<bool> ShowFix;
        internal static ConfigEntry<bool> ShowNotice;
        internal static ConfigEntry<bool> FixCheckpointRestore;
        internal static ConfigEntry<bool> AllowSporeExplosionVfx;
        internal static ConfigEntry<bool> IgnorePoisonStatusLock;
        internal static ConfigEntry<bool> CriticalHarm;
        internal static ConfigEntry<bool> BlockCriticalHarm;
        internal static ConfigEntry<bool> BroadHarm;
        internal static ConfigEntry<bool> HarmGroupsMigrated;
        internal static ConfigEntry<bool> ItemBlacklistEnabled;
        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;
            Language.Initialize(Config.Bind("General", "Language", "zh-CN", new ConfigDescription(
                "语言 / Language：zh-CN = 简体中文，en = original English (enhancements included). 修改后需重启。", new AcceptableValueList<string>("zh-CN", "en"))));
            Notifications = Config.Bind("Game feed", "Notifications", true, Language.T(
                "游戏内弹出哨兵通知。关闭后仍会记录到窗口的日志页与导出报告；也可在窗口的日志页切换。", "Show Sentinel notifications in-game. They remain in the Log page and exported reports; also toggleable from the Log page."));
            MaxNotifications = Config.Bind("Game feed", "MaxNotifications", 3, new ConfigDescription(Language.T(
                "游戏内同时显示的哨兵通知条数上限（1-20）：只显示最新的 N 条，更早的从游戏内通知中隐藏（仍保留在窗口日志里）。也可在窗口的日志页设置。", "Maximum Sentinel notifications shown in-game (1-20). Only the newest N are shown; older ones remain in the Log page. Also editable from the Log page."), new AcceptableValueRange<int>(1, 20)));
            FontSize = Config.Bind("Game feed", "FontSize", 0, new ConfigDescription(Language.T(
                "游戏内通知文字字号：0 = 跟随游戏默认，10-48 = 自定义字号（只影响哨兵通知行，游戏原生的加入/离开消息保持原字号）。也可在窗口的日志页设置。", "In-game notification font size: 0 = game default, 10-48 = custom. Only Sentinel notification lines are affected. Also editable from the Log page."), new AcceptableValueRange<int>(0, 48)));
            ShowCheat = Config.Bind("Game feed", "ShowCheat", true, Language.T("在游戏内通知中显示“作弊或已拦截”类消息（红色）。", "Show cheat/blocked findings in-game (red)."));
            ShowSuspicious = Config.Bind("Game feed", "ShowSuspicious", true, Language.T("在游戏内通知中显示“可疑，可能误判”类消息（橙色）。", "Show suspicious findings in-game (orange)."));
            ShowFix = Config.Bind("Game feed", "ShowFix", true, Language.T("在游戏内通知中显示“已修复”类消息（绿色）。", "Show fixed findings in-game (green)."));
            ShowNotice = Config.Bind("Game feed", "ShowNotice", false, Language.T("在游戏内通知中显示“提示，没有问题”类消息（棕色）。默认关闭；也可在窗口的日志页切换。", "Show notice findings in-game (brown). Off by default; also toggleable from the Log page."));
            FixCheckpointRestore = Config.Bind("Protection", "FixCheckpointRestore", true, Language.T("作为客机，检查点旗帜恢复物品时按 RegainItems 快照放行；修复 HandGuard 把正常复活恢复误判为强制塞物品。", "As client, allow checkpoint-flag restored items using the RegainItems snapshot; prevents HandGuard from treating normal revival restores as forced items."));
            AllowSporeExplosionVfx = Config.Bind("Protection", "AllowSporeExplosionVfx", true, Language.T("放行正常食用爆炸孢子蘑菇时客户端发送的 VFX_SporeExploExploEdibleSpawn 特效，不再误报 spawned a resource；其他资源生成仍按原规则处理。", "Allow the client VFX_SporeExploExploEdibleSpawn effect from the edible spore mushroom; stops the false spawned a resource warning. Other resource spawns keep the original rule."));
            IgnorePoisonStatusLock = Config.Bind("Protection", "IgnorePoisonStatusLock", true, Language.T("只跳过 Poison 状态期待，不跳过整个 StatusAudit；同一物品的其他状态仍检查。", "Skip only the Poison status expectation, not the whole StatusAudit. Other statuses from the same item are still checked."));
            CriticalHarm = Config.Bind("Cheat detection", "CriticalHarm", true, Language.T("主要防护：击杀、诅咒（僵尸化/石化）、传送、击飞；默认开启并拦截。", "Primary protection: kills, curses (zombify/petrify), teleports, and flings. Enabled and blocking by default."));
            BlockCriticalHarm = Config.Bind("Cheat detection", "BlockCriticalHarm", true, Language.T("拦截主要防护命中的指令；默认开启。", "Block RPCs caught by primary protection. Enabled by default."));
            BroadHarm = Config.Bind("Cheat detection", "BroadHarm", false, Language.T("可选防护：击晕、击倒、推搡；默认关闭，较容易误判。", "Optional protection: stuns, knockdowns, and pushes. Off by default; more prone to false positives."));
            HarmGroupsMigrated = Config.Bind("Internal", "HarmGroupsMigrated", false, Language.T(
                "内部标记：旧版伤害检测已迁移为“关键开、广域关”。请勿修改。", "Internal marker: old harm settings were migrated to critical on, broad off. Do not edit."));
            ItemBlacklistEnabled = Config.Bind("Protection", "ItemBlacklistEnabled", true, Language.T(
                "开启物品黑名单拦截。关闭后黑名单只保留配置，不参与拦截。", "Enable custom item blacklist blocking. When off, the list is kept but not enforced."));
            // 一次性回填：本版本起“提示，没有问题”通知默认关闭，只改写一次，之后再开启不会被覆盖。
            ConfigEntry<bool> noticeApplied = Config.Bind("Internal", "NoticeDefaultOffApplied", false, Language.T(
                "内部标记：本版本起“提示，没有问题”通知默认关闭。请勿修改。", "Internal marker: Notice notifications default off since this version. Do not edit."));
            if (!noticeApplied.Value)
            {
                ShowNotice.Value = false;
                noticeApplied.Value = true;
            }
            RemoveObsoleteItemSpawnConfig();
            if (Language.English) Config.Save();
            try
            {
                _harmony = new Harmony(Guid);
                Localizer.Apply(_harmony, Logger);
                ItemSpawnGuard.Apply(_harmony, ModAccess.ModAssembly, Logger);
                CheckpointRestoreGuard.Apply(_harmony, ModAccess.ModAssembly, Logger);
                SporeVfxCompat.Apply(_harmony, ModAccess.ModAssembly, Logger);
                PoisonStatusCompat.Apply(_harmony, ModAccess.ModAssembly, Logger);
                HarmGroups.Apply(_harmony, ModAccess.ModAssembly, Logger, CriticalHarm, BlockCriticalHarm, BroadHarm, HarmGroupsMigrated);
                FlightWaterCompat.Apply(_harmony, ModAccess.ModAssembly, Logger);
                ZombieBiteCompat.Apply(_harmony, ModAccess.ModAssembly, Logger);
                PermanentTrust.Apply(_harmony, ModAccess.ModAssembly, Logger);
                ItemBlacklistUi.Apply(_harmony, ModAccess.ModAssembly, Logger, ItemBlacklistEnabled);
                BlacklistAuditCompat.Apply(_harmony, ModAccess.ModAssembly, Logger);
                OriginalItemSwitchCompat.Apply(_harmony, ModAccess.ModAssembly, Logger);
                InventoryMessageCompat.Apply(_harmony, ModAccess.ModAssembly, Logger);
                if (!Language.English) ConfigComments.Localize();
            }
            catch (Exception exception)
            {
                Logger.LogError(Language.T("汉化包加载失败（游戏仍可正常游玩）：", "Enhancement load failed (the game can still run): ") + exception);
            }
        }

        private void RemoveObsoleteItemSpawnConfig()
        {
            try
            {
                if (Config == null || string.IsNullOrEmpty(Config.ConfigFilePath)
                    || !System.IO.File.Exists(Config.ConfigFilePath)) return;
                string text = System.IO.File.ReadAllText(Config.ConfigFilePath);
                bool changed = false;
                if (text.IndexOf("BlockGameItemSpawn", StringComparison.Ordinal) >= 0)
                {
                    ConfigEntry<string> obsolete = Config.Bind("Protection", "BlockGameItemSpawn", string.Empty);
                    Config.Remove(obsolete.Definition);
                    changed = true;
                    Logger.LogInfo("已删除旧配置键 [Protection] BlockGameItemSpawn（物品防护改为跟随原版 F6 开关）");
                }
                if (text.IndexOf("ItemDetectOnly", StringComparison.Ordinal) >= 0)
                {
                    ConfigEntry<bool> obsolete = Config.Bind("Protection", "ItemDetectOnly", false);
                    Config.Remove(obsolete.Definition);
                    changed = true;
                    Logger.LogInfo("已删除旧配置键 [Protection] ItemDetectOnly（仅检测功能已移除）");
                }
                if (text.IndexOf("BlockBroadHarm", StringComparison.Ordinal) >= 0)
                {
                    ConfigEntry<string> obsolete = Config.Bind("Cheat detection", "BlockBroadHarm", string.Empty);
                    Config.Remove(obsolete.Definition);
                    changed = true;
                    Logger.LogInfo("已删除旧配置键 [Cheat detection] BlockBroadHarm（可选防护现在只检测、不拦截）");
                }
                if (changed) Config.Save();
            }
            catch (Exception exception)
            {
                Logger.LogWarning("删除旧物品防护配置失败（不影响使用）：" + exception.Message);
            }
        }

        private void OnDestroy()
        {
            try { _harmony?.UnpatchSelf(); } catch (Exception) { }
        }
    }
}
