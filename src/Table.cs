/*
 * Turns the parallel arrays of TranslationTable into lookups: per method key, the entries by
 * index, and per method key, a map from original text to replacement. Both maps are built once,
 * when the class is first used.
 */
using System.Collections.Generic;

namespace PeakSentinel.Chinese {
    internal readonly struct Entry {
        internal readonly string Original;
        internal readonly string Replacement;
        internal Entry(string original, string replacement) { Original = original; Replacement = replacement; }
    }

    internal static class Table {
        /// <summary>
        /// The keys are compared ordinally, and a repeated key and index pair keeps the last row.
        /// </summary>
        internal static readonly Dictionary<string, Dictionary<int, Entry>> ByMethod = Build();
        /// <summary>
        /// Must stay declared after ByMethod, because static initializers run in textual order and
        /// BuildOriginals reads ByMethod.
        /// </summary>
        internal static readonly Dictionary<string, Dictionary<string, string>> OriginalsByMethod = BuildOriginals();
        internal static int MethodCount { get { return ByMethod.Count; } }
        /// <summary>
        /// Counts raw table rows, including duplicates that Build overwrote, so it can exceed the
        /// number of stored entries.
        /// </summary>
        internal static int EntryCount { get { return TranslationTable.Keys.Length; } }

        private static Dictionary<string, Dictionary<int, Entry>> Build() {
            var result = new Dictionary<string, Dictionary<int, Entry>>(System.StringComparer.Ordinal);
            // Keys, Indexes, Originals and Replacements are read by the same index, so they must
            // all have at least the length of Keys.
            for (var i = 0; i < TranslationTable.Keys.Length; i++) {
                var key = TranslationTable.Keys[i];
                if (!result.TryGetValue(key, out var values)) {
                    values = new Dictionary<int, Entry>();
                    result.Add(key, values);
                }
                values[TranslationTable.Indexes[i]] = new Entry(TranslationTable.Originals[i], TranslationTable.Replacements[i]);
            }
            return result;
        }

        private static Dictionary<string, Dictionary<string, string>> BuildOriginals() {
            var result = new Dictionary<string, Dictionary<string, string>>(System.StringComparer.Ordinal);
            foreach (var method in ByMethod) {
                var strings = new Dictionary<string, string>(System.StringComparer.Ordinal);
                foreach (var entry in method.Value.Values) {
                    // When several indexes of a method share one original text, only the first
                    // entry enumerated supplies its replacement.
                    if (!strings.ContainsKey(entry.Original)) strings.Add(entry.Original, entry.Replacement);
                }
                result.Add(method.Key, strings);
            }
            return result;
        }
    }
}
