/*
 * Installs Harmony patches into the loaded mod by reflection. In Chinese mode, Translate first
 * rewrites string constants in every table-listed method with a transpiler, then patches finding
 * text, report export and fonts. In both languages, Apply then hooks the notification feed and the
 * colored-name handling in the log page, player list, profile and name checks. Each target is
 * looked up by type and method name. A missing target or a failed patch only logs a warning, so
 * one mismatch does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;
using TMPro;

namespace PeakSentinel.Chinese
{
    // 把汉化接进原版哨兵：中文时按翻译表替换原版方法里的字符串、修正静态文本、汉化发现与报告、
    // 给字体接中文回退；两种语言下都接入游戏内通知整形与彩色名字。
    internal static class Localizer
    {
        /// <summary>
        /// Declared limits the search to members the type itself declares, so each method is
        /// visited once in the type loop even if other types inherit it. Any also finds inherited
        /// members, for single lookups.
        /// </summary>
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        private static ManualLogSource _log;
        /// <summary>
        /// Transpiler increments this while Harmony runs it inside each Patch call, so the count is
        /// complete when Translate logs it.
        /// </summary>
        private static int _replaced;

        internal static void Apply(Harmony harmony, ManualLogSource log)
        {
            Assembly mod = ModAccess.ModAssembly;
            if (mod == null || harmony == null) return;
            _log = log;
            if (!Language.English) Translate(harmony, mod, log);
            // Several prefixes land on AddMessage: FeedControl's Prefix, FeedNamePrefix and, in
            // Chinese mode, FeedFontPrefix. Each Patch call adds to the method's patch list, and
            // Harmony runs all of them.
            Patch(harmony, FeedControl.LogType, "AddMessage", "游戏内通知", Hook(typeof(FeedControl), "Prefix"), Hook(typeof(FeedControl), "Postfix"));
            Patch(harmony, FeedControl.LogType, "AddMessage", "通知中的彩色名字", Hook(typeof(Localizer), nameof(FeedNamePrefix)), null);
            Patch(harmony, FeedControl.LogType, "RebuildString", "游戏内通知", null, Hook(typeof(FeedControl), "RebuildPostfix"));
            foreach (var entry in new[] { ChinesePlugin.Notifications, ChinesePlugin.ShowCheat, ChinesePlugin.ShowSuspicious, ChinesePlugin.ShowFix, ChinesePlugin.ShowNotice })
                entry.SettingChanged += OnFeedSettingChanged;
            ChinesePlugin.MaxNotifications.SettingChanged += OnFeedSettingChanged;
            ChinesePlugin.FontSize.SettingChanged += OnFeedSettingChanged;
            Patch(harmony, mod.GetType("PeakSentinel.Ui.Pages.LogPage"), "LineOf", "日志页彩色名字", null, Hook(typeof(RichTextPatches), "LineOfPostfix"));
            Patch(harmony, mod.GetType("PeakSentinel.Ui.PlayerListView"), "Refresh", "玩家列表彩色名字",
                Hook(typeof(RichTextUi), "PlayerListPrefix"), Hook(typeof(RichTextUi), "PlayerListPostfix"));
            Patch(harmony, mod.GetType("PeakSentinel.Ui.PlayerProfileView"), "Refresh", "玩家档案彩色名字",
                Hook(typeof(RichTextUi), "ProfilePrefix"), Hook(typeof(RichTextUi), "ProfilePostfix"));
            Type names = mod.GetType("PeakSentinel.Detection.NameAudit");
            Patch(harmony, names, "Check", "彩色名字提示", Hook(typeof(ColorNameNotices), "CheckPrefix"), null);
            Patch(harmony, names, "IsRename", "彩色名字改名判定", Hook(typeof(Localizer), nameof(RenamePrefix)), null);
            Patch(harmony, names, "SameName", "彩色名字冒充判定", Hook(typeof(Localizer), nameof(SameNamePrefix)), null);
        }

        private static void Translate(Harmony harmony, Assembly mod, ManualLogSource log)
        {
            try
            {
                string version = Chainloader.PluginInfos["peaksentinel"].Metadata.Version.ToString();
                // A version mismatch only warns; rows whose text no longer matches are simply not
                // applied by Transpiler.
                if (version != ChinesePlugin.TargetPeakSentinelVersion)
                    log?.LogWarning("汉化：原版哨兵版本 " + version + " 与汉化适配的 " + ChinesePlugin.TargetPeakSentinelVersion + " 不同，部分文本可能没有汉化。");
                var transpiler = Hook(typeof(Localizer), nameof(Transpiler));
                int methods = 0;
                _replaced = 0;
                foreach (Type type in mod.GetTypes())
                {
                    foreach (MethodBase method in type.GetMethods(Declared).Cast<MethodBase>().Concat(type.GetConstructors(Declared)))
                    {
                        // The static constructors have already run; StaticStrings fixes what they filled.
                        string key = KeyOf(method);
                        // Abstract methods have no body to rewrite. A method is patched only when
                        // the table holds rows for its exact key.
                        if (method.IsAbstract || key.EndsWith("::.cctor()", StringComparison.Ordinal) || !Table.ByMethod.ContainsKey(key)) continue;
                        try
                        {
                            harmony.Patch(method, transpiler: transpiler);
                            methods++;
                        }
                        catch (Exception exception) { log?.LogWarning("汉化：" + key + " 接入失败：" + exception.Message); }
                    }
                }
                StaticStrings.Fix(mod, log);
                log?.LogInfo("汉化：已接入 " + methods + " 个方法、替换 " + _replaced + " 条文本（翻译表 " + Table.MethodCount + " 个方法、" + Table.EntryCount + " 行）。");
            }
            catch (Exception exception) { log?.LogWarning("汉化：翻译表接入失败：" + exception.Message); }
            // These patches sit outside the try, so they are still attempted when the table pass
            // fails.
            Patch(harmony, mod.GetType("PeakSentinel.Reporting.Report"), "Add", "发现文本", Hook(typeof(Localizer), nameof(FindingPrefix)), null);
            Patch(harmony, mod.GetType("PeakSentinel.Reporting.Report"), "Export", "导出报告", null, Hook(typeof(RichTextPatches), "ReportPostfix"));
            Patch(harmony, mod.GetType("PeakSentinel.Ui.SentinelUi")?.GetProperty("Font")?.GetGetMethod(), "窗口字体", null, Hook(typeof(Localizer), nameof(FontPostfix)));
            Patch(harmony, FeedControl.LogType, "AddMessage", "通知字体", Hook(typeof(Localizer), nameof(FeedFontPrefix)), null);
        }

        /// <summary>
        /// Key of a method in the table: declaring type, "::", name and parameter types, e.g.
        /// "PeakSentinel.Settings.DetectionSettings::.ctor(BepInEx.Configuration.ConfigFile)".
        /// </summary>
        internal static string KeyOf(MethodBase method)
        {
            // Nested types appear with '+' as in Type.FullName, and parameter types are joined
            // with commas and no spaces. Table keys must be written in exactly this form to match.
            return method.DeclaringType.FullName + "::" + method.Name + "(" + string.Join(",", method.GetParameters().Select(parameter => parameter.ParameterType.FullName)) + ")";
        }

        /// <summary>
        /// The index is the position of an ldstr among the method's ldstr instructions; a text is
        /// swapped only where both its index and its original match the table.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            // entries stays null for a method with no rows, and then every instruction passes
            // through unchanged.
            Table.ByMethod.TryGetValue(KeyOf(original), out var entries);
            int index = 0;
            foreach (CodeInstruction instruction in instructions)
            {
                if (instruction.opcode == OpCodes.Ldstr)
                {
                    // For example, the PlayerProfileView constructor row has index 1 and "Trust
                    // this player". Only the second ldstr is replaced, and only if its text is
                    // still exactly that; otherwise the English text stays.
                    if (entries != null && entries.TryGetValue(index, out var entry) && instruction.operand as string == entry.Original)
                    {
                        instruction.operand = entry.Replacement;
                        _replaced++;
                    }
                    // Counted for every ldstr, matched or not, so positions stay aligned with the
                    // table's indexes.
                    index++;
                }
                yield return instruction;
            }
        }

        /// <summary>
        /// Harmony binds action and result by name to Report.Add's parameters, so the rewrite
        /// happens before Add stores the finding.
        /// </summary>
        private static void FindingPrefix(ref string action, ref string result)
        {
            // Dynamic names are localized first, then item names, and then the whole phrase is
            // translated; each step works on the previous step's output.
            action = Composer.Translate(ItemNames.Localize(DynamicNames.Localize(action)));
            result = Composer.ReasonAgainst(Composer.WhereTo(result));
        }

        private static void FontPostfix(TMP_FontAsset __result)
        {
            // Runs on every read of SentinelUi.Font, so whichever font asset the window receives
            // gets the fallback.
            FontFallback.Ensure(__result);
        }

        private static void FeedFontPrefix(object __instance)
        {
            // Reads the feed's text component through FeedControl.TextField on each AddMessage
            // call. A missing component passes null on to Ensure.
            FontFallback.Ensure((FeedControl.TextField.GetValue(__instance) as TMP_Text)?.font);
        }

        private static void FeedNamePrefix(ref string s)
        {
            // Only feed lines recognised as the mod's own have their name colors restored; other
            // messages pass unchanged.
            if (FeedControl.IsSentinel(s)) s = RichTextNames.RestoreColors(s);
        }

        // 只改了颜色的名字不算改名。
        private static bool RenamePrefix(string before, string after, ref bool __result)
        {
            // Lets IsRename run unless the two names differ only in color. In that case IsRename
            // is skipped and reports no rename.
            if (!RichTextNames.IsColorOnly(before, after, false)) return true;
            __result = false;
            return false;
        }

        // 冒充判定比较去掉标签后的名字。
        private static void SameNamePrefix(ref string first, ref string second)
        {
            // first and second must match SameName's parameter names for Harmony to bind them.
            first = RichTextNames.StripForCompare(first);
            second = RichTextNames.StripForCompare(second);
        }

        private static void OnFeedSettingChanged(object sender, EventArgs args)
        {
            FeedControl.Refresh();
        }

        private static HarmonyMethod Hook(Type type, string name)
        {
            return new HarmonyMethod(type.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public));
        }

        private static void Patch(Harmony harmony, Type type, string method, string part, HarmonyMethod prefix, HarmonyMethod postfix)
        {
            // A missing type becomes a null target, which the overload below reports as not found.
            Patch(harmony, type?.GetMethod(method, Any), part, prefix, postfix);
        }

        private static void Patch(Harmony harmony, MethodBase target, string part, HarmonyMethod prefix, HarmonyMethod postfix)
        {
            if (target == null) { _log?.LogWarning("汉化：找不到" + part + "的目标方法，未接入。"); return; }
            try
            {
                harmony.Patch(target, prefix: prefix, postfix: postfix);
                _log?.LogInfo("汉化：已接入" + part + "（" + target.DeclaringType.Name + "." + target.Name + "）。");
            }
            catch (Exception exception) { _log?.LogWarning("汉化：" + part + "接入失败：" + exception.Message); }
        }
    }
}
