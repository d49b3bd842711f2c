/*
 * Rewrites the English "## " description lines in the plugin's config file under the BepInEx
 * config folder into Chinese. It uses a lookup that is built once from the translation-table
 * entries of the Settings constructors. Localize reads the file and replaces every description
 * line whose text is a key in that lookup. It writes the file back only when a line changed,
 * keeping the detected line ending and the presence or absence of a UTF-8 BOM. Any failure is
 * logged as a warning instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace PeakSentinel.Chinese
{
    /// <summary>
    ///     汉化配置文件里的说明行。
    ///     配置文件里的 ## 说明行是英文原文，这里按说明表重写对应的行；表里没有的原文一律保留。
    /// </summary>
    internal static class ConfigComments
    {
        /// <summary>
        /// Resolved lazily on the first Localize call and reused afterwards.
        /// </summary>
        private static string _path;

        internal static void Localize()
        {
            try
            {
                if (_path == null)
                    _path = Path.Combine(BepInEx.Paths.ConfigPath, "peaksentinel.cfg");

                if (!File.Exists(_path))
                    return;

                // Checked separately because ReadAllText strips a leading BOM, so the BOM's
                // presence has to be known before reading if the write is to restore it.
                var bom = HasBom(_path);
                var text = File.ReadAllText(_path, Encoding.UTF8);

                // An empty table or a file with no "## " text leaves nothing to rewrite, so the
                // split and the write are skipped.
                if (Descriptions.Count == 0 || text.IndexOf("## ", StringComparison.Ordinal) < 0)
                    return;

                // A single CRLF anywhere makes the whole file be written back with CRLF, so mixed
                // line endings come out uniform.
                var newline = text.IndexOf("\r\n", StringComparison.Ordinal) >= 0 ? "\r\n" : "\n";
                // A trailing newline yields an empty last element, and Join restores that newline
                // on write.
                var lines = text.Replace("\r\n", "\n").Split('\n');
                var changed = false;

                for (var i = 0; i < lines.Length; i++)
                {
                    if (!lines[i].StartsWith("## ", StringComparison.Ordinal))
                        continue;

                    // Only trailing whitespace is trimmed: "## Max lines  " looks up "Max lines",
                    // but extra leading spaces stay part of the key.
                    var key = lines[i].Substring(3).TrimEnd();

                    if (!Descriptions.TryGetValue(key, out var translated))
                        continue;

                    // A line that is already translated no longer matches an English key, so
                    // running this again leaves it unchanged.
                    lines[i] = "## " + translated;
                    changed = true;
                }

                // Writing only on change avoids rewriting an untouched file on every call.
                if (changed)
                    File.WriteAllText(_path, string.Join(newline, lines), new UTF8Encoding(bom));
            }
            catch (Exception e)
            {
                // Log can still be null when this runs before the plugin has set it up.
                if (ChinesePlugin.Log != null)
                    ChinesePlugin.Log.LogWarning("汉化：无法汉化配置说明：" + e.Message);
            }
        }

        private static bool HasBom(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                var head = new byte[3];
                // A file shorter than three bytes counts as having no BOM.
                return stream.Read(head, 0, 3) == 3 && head[0] == 0xEF && head[1] == 0xBB && head[2] == 0xBF;
            }
        }

        /// <summary>
        ///     从 Settings 构造函数的翻译表里取出说明原文到译文的索引。
        /// </summary>
        private static Dictionary<string, string> BuildDescriptions()
        {
            var map = new Dictionary<string, string>(StringComparer.Ordinal);

            foreach (var method in Table.ByMethod)
            {
                // Only keys of constructor methods on a Settings type are used; other entries in
                // Table.ByMethod are ignored.
                if (!method.Key.Contains("::.ctor(") || !method.Key.Contains(".Settings."))
                    continue;

                foreach (var entry in method.Value.Values)
                {
                    // Originals of 12 characters or fewer are skipped. When the same original
                    // appears under several constructors, the first one seen wins.
                    if (entry.Original.Length > 12 && !map.ContainsKey(entry.Original))
                        map.Add(entry.Original, entry.Replacement);
                }
            }

            return map;
        }

        /// <summary>
        /// Built once when the class is first used, so Table.ByMethod must already be filled at
        /// that point; later changes to it are not picked up.
        /// </summary>
        private static readonly Dictionary<string, string> Descriptions = BuildDescriptions();
    }
}
