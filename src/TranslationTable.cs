/*
 * Holds the translation data as one array of rows and exposes it as four parallel arrays, built
 * once when the class is first used. Keys use the same format as Localizer.KeyOf. Localizer swaps
 * a string only when its ldstr position and its English text both match a row. A row whose text no
 * longer matches the method is simply left unused rather than causing an error.
 */
using System.Linq;

namespace PeakSentinel.Chinese
{
    // 原版哨兵的英文文本与译文：每行一个方法（见 Localizer.KeyOf）、它的第几个 ldstr、原文、译文。
    internal static class TranslationTable
    {
        /// <summary>
        /// Index counts the method's ldstr instructions from zero, untranslated ones included, so
        /// gaps are normal: Report::Export() lists 0, 1 and 3 and leaves index 2 as it is.
        /// Originals must match exactly, trailing spaces included, as in "stunned " and "pushed ",
        /// because the comparison is plain string equality. Markup such as "&lt;noparse&gt;" is
        /// kept in the replacement so the surrounding text still parses. One English word used in
        /// several methods, like "refused", needs a row for each method. Rows keyed on ::.cctor()
        /// are skipped by Localizer.Translate's patch loop.
        /// </summary>
        private static readonly (string Key, int Index, string Original, string Replacement)[] Rows =
        {
            ("PeakSentinel.Ui.SentinelWindow::.cctor()", 0, "Cheats", "作弊"),
            ("PeakSentinel.Ui.SentinelWindow::.cctor()", 1, "Items", "物品"),
            ("PeakSentinel.Ui.SentinelWindow::.cctor()", 2, "Players", "玩家"),
            ("PeakSentinel.Ui.SentinelWindow::.cctor()", 3, "Log", "日志"),
            ("PeakSentinel.Ui.PlayerProfileView::.ctor(PeakSentinel.Ui.SentinelUi,UnityEngine.Transform,PeakSentinel.Reporting.Report)", 1, "Trust this player", "信任该玩家"),
            ("PeakSentinel.Ui.Pages.CheatsPage::.ctor(PeakSentinel.Ui.PageContext,UnityEngine.Transform,PeakSentinel.Settings.DetectionSettings)", 0, "Cheat detection", "作弊检测"),
            ("PeakSentinel.Ui.Pages.CheatsPage::.ctor(PeakSentinel.Ui.PageContext,UnityEngine.Transform,PeakSentinel.Settings.DetectionSettings)", 1, "Detect kills, pushes and curses on other players", "检测对其他玩家的击杀、推搡和诅咒"),
            ("PeakSentinel.Ui.Pages.CheatsPage::.ctor(PeakSentinel.Ui.PageContext,UnityEngine.Transform,PeakSentinel.Settings.DetectionSettings)", 2, "Block harm to other players", "拦截对其他玩家的伤害"),
            ("PeakSentinel.Ui.Pages.CheatsPage::.ctor(PeakSentinel.Ui.PageContext,UnityEngine.Transform,PeakSentinel.Settings.DetectionSettings)", 3, "Attackers are recorded in the log even when nothing is blocked.", "即使没有拦截，攻击者会被记录在日志里。"),
            ("PeakSentinel.Ui.Pages.ItemsPage::.ctor(PeakSentinel.Ui.PageContext,UnityEngine.Transform,PeakSentinel.Settings.ProtectionSettings)", 0, "Item protection", "物品防护"),
            ("PeakSentinel.Ui.Pages.ItemsPage::.ctor(PeakSentinel.Ui.PageContext,UnityEngine.Transform,PeakSentinel.Settings.ProtectionSettings)", 1, "Block cheat item spawns", "拦截作弊物品刷出"),
            ("PeakSentinel.Ui.Pages.ItemsPage::.ctor(PeakSentinel.Ui.PageContext,UnityEngine.Transform,PeakSentinel.Settings.ProtectionSettings)", 2, "Items that other players spawn from nothing are removed.", "其他玩家凭空生成的物品会被移除。"),
            ("PeakSentinel.Ui.Pages.LogPage::.ctor(PeakSentinel.Ui.PageContext,UnityEngine.Transform)", 0, "Findings", "发现记录"),
            ("PeakSentinel.Ui.Pages.LogPage::.ctor(PeakSentinel.Ui.PageContext,UnityEngine.Transform)", 1, "Export report", "导出报告"),
            ("PeakSentinel.Ui.Pages.LogPage+<>c__DisplayClass2_0::<.ctor>b__0()", 0, "Saved to ", "已保存到 "),
            ("PeakSentinel.Settings.DetectionSettings::.ctor(BepInEx.Configuration.ConfigFile)", 2, "Detect kills, pushes and curses that players cast on other players.", "检测玩家对其他玩家的击杀、推搡和诅咒。"),
            ("PeakSentinel.Settings.DetectionSettings::.ctor(BepInEx.Configuration.ConfigFile)", 5, "Refuse the harmful actions detected on other players.", "拦截检测到的对其他玩家的伤害。"),
            ("PeakSentinel.Settings.ProtectionSettings::.ctor(BepInEx.Configuration.ConfigFile)", 2, "Block items that other players spawn from nothing.", "拦截其他玩家凭空生成的物品。"),
            ("PeakSentinel.Reporting.Report::Refuse(Photon.Realtime.Player,PeakSentinel.Reporting.Category,System.String,System.String,System.Boolean,System.Action)", 0, "refused", "已拦截"),
            ("PeakSentinel.Reporting.Report::Add(Photon.Realtime.Player,PeakSentinel.Reporting.Kind,PeakSentinel.Reporting.Category,System.String,System.String)", 2, ">[Sentinel] <noparse>", ">[哨兵] <noparse>"),
            ("PeakSentinel.Reporting.Report::Export()", 0, "Sentinel report", "哨兵报告"),
            ("PeakSentinel.Reporting.Report::Export()", 1, "Room: ", "房间："),
            ("PeakSentinel.Reporting.Report::Export()", 3, "Findings: ", "发现数："),
            ("PeakSentinel.Protection.HandGuard::Inspect(PeakSentinel.Network.RpcCall)", 2, "refused", "已拦截"),
            ("PeakSentinel.Speedrun.MushroomTable::.cctor()", 0, "no effect", "无效果"),
            ("PeakSentinel.Speedrun.MushroomTable::.cctor()", 1, "sleepy", "困倦"),
            ("PeakSentinel.Speedrun.MushroomTable::.cctor()", 2, "glowing", "发光"),
            ("PeakSentinel.Speedrun.MushroomTable::.cctor()", 3, "faster", "加速"),
            ("PeakSentinel.Speedrun.MushroomTable::.cctor()", 4, "slower", "减速"),
            ("PeakSentinel.Detection.KnockdownAudit::Inspect(PeakSentinel.Network.RpcCall)", 3, "stunned ", "击晕了 "),
            ("PeakSentinel.Detection.KnockdownAudit::Inspect(PeakSentinel.Network.RpcCall)", 4, "knocked down ", "击倒了 "),
            ("PeakSentinel.Detection.PushAudit::Inspect(PeakSentinel.Network.RpcCall)", 1, "pushed ", "推搡了 "),
            ("PeakSentinel.Detection.ControlAudit::.cctor()", 1, "killed", "击杀了"),
            ("PeakSentinel.Detection.ControlAudit::.cctor()", 3, "flung", "击飞了"),
            ("PeakSentinel.Detection.ControlAudit::.cctor()", 5, "flung", "击飞了"),
            ("PeakSentinel.Detection.WorldAudit::Inspect(PeakSentinel.Network.RpcCall)", 0, "spawned a resource '", "生成了资源 '"),
            ("PeakSentinel.Detection.WorldAudit::Inspect(PeakSentinel.Network.RpcCall)", 2, "refused", "已拦截"),
            ("PeakSentinel.Detection.InstantiateAudit::Inspect(Photon.Realtime.Player,UnityEngine.GameObject)", 0, "from nothing", "（凭空）"),
            ("PeakSentinel.Detection.InstantiateAudit::ReportSpawn(Photon.Realtime.Player,UnityEngine.GameObject,System.Boolean,System.String)", 1, "spawned '", "生成了 '"),
            ("PeakSentinel.Detection.InstantiateAudit::ReportSpawn(Photon.Realtime.Player,UnityEngine.GameObject,System.Boolean,System.String)", 3, "removed", "已移除"),
            ("PeakSentinel.Detection.StatusAudit::Tick()", 0, "ate '", "吃了 '"),
            ("PeakSentinel.Detection.StatusAudit::Tick()", 1, "' but ", "'，但 "),
            ("PeakSentinel.Detection.StatusAudit::Tick()", 2, " never changed", " 始终没有变化"),
            ("PeakSentinel.Detection.CheatModScan::Scan(Photon.Realtime.Player)", 1, "uses ", "使用了"),
            ("PeakSentinel.Detection.CheatModScan::.cctor()", 1, "a cheat menu", "作弊菜单"),
            ("PeakSentinel.Detection.CheatModScan::.cctor()", 3, "a runtime object editor", "运行时对象编辑器"),
            ("PeakSentinel.Detection.CheatModScan::.cctor()", 5, "the developer console", "开发者控制台"),
            ("PeakSentinel.Detection.NameAudit::Check(Photon.Realtime.Player)", 0, "renamed from ", "改了名，原名 "),
            ("PeakSentinel.Detection.NameAudit::Check(Photon.Realtime.Player)", 1, "took another player's name", "用了其他玩家的名字"),
            ("PeakSentinel.Detection.Flight.FlightAudit::Check(Character,System.Single)", 0, "flew for ", "飞行了 "),
            ("PeakSentinel.Detection.Flight.FlightAudit::Check(Character,System.Single)", 2, " s", " 秒"),
        };

        /// <summary>
        /// Entry i of Keys, Indexes, Originals and Replacements always comes from Rows[i], so all
        /// four have the same length and order and can be paired by position. Static field
        /// initializers run in textual order, so Rows must stay declared before these fields;
        /// otherwise Select would receive null.
        /// </summary>
        internal static readonly string[] Keys = Rows.Select(row => row.Key).ToArray();
        /// <summary>
        /// Zero-based ldstr positions, e.g. 3 for the "Attackers are recorded..." text in the
        /// CheatsPage constructor.
        /// </summary>
        internal static readonly int[] Indexes = Rows.Select(row => row.Index).ToArray();
        /// <summary>
        /// English texts expected at those positions, compared exactly.
        /// </summary>
        internal static readonly string[] Originals = Rows.Select(row => row.Original).ToArray();
        /// <summary>
        /// Texts that replace a matching original. They keep any leading or trailing space the
        /// surrounding code concatenates against, as the " s" row does.
        /// </summary>
        internal static readonly string[] Replacements = Rows.Select(row => row.Replacement).ToArray();
    }
}
