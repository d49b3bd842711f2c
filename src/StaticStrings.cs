/*
 * Rewrites translatable strings that sit in static readonly collections of the loaded mod's types,
 * reaching each field by reflection and replacing its contents in place. Fix runs one repair per
 * known field: plain string arrays, dictionary values, and arrays of two-string tuples whose
 * second item is translated. Each repair looks up replacements in Table.OriginalsByMethod under
 * the owning type's static constructor, since that is where those fields receive their strings. A
 * missing type, field, shape or table entry makes a repair do nothing, and exceptions become
 * logged warnings.
 */
using System;
using System.Collections;
using System.Reflection;
using BepInEx.Logging;

namespace PeakSentinel.Chinese {
    /// <summary>
    /// Some mod-authored UI strings live in static readonly arrays/dictionaries. Harmony
    /// property setters cannot reach those values, so retranslate the array contents here.
    /// </summary>
    internal static class StaticStrings {
        /// <summary>
        /// Each helper catches its own exceptions, so one failing field only logs a warning and the
        /// remaining fields still get translated.
        /// </summary>
        internal static void Fix(Assembly mod, ManualLogSource log) {
            FixArray(mod, "PeakSentinel.Ui.SentinelWindow", "Tabs", log);
            FixArray(mod, "PeakSentinel.Speedrun.MushroomTable", "EffectNames", log);
            FixDictionaryValues(mod, "PeakSentinel.Detection.ControlAudit", "Actions", log);
            FixTupleArray(mod, "PeakSentinel.Detection.CheatModScan", "Markers", log);
            FixTupleArray(mod, "PeakSentinel.Detection.CheatModScan", "ConsoleMarkers", log);
        }

        private static void FixArray(Assembly mod, string typeName, string fieldName, ManualLogSource log) {
            try {
                var type = mod.GetType(typeName);
                // Both public and non-public static fields are searched, so the field's access
                // level does not matter.
                var field = type == null ? null : type.GetField(fieldName, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                var values = field == null ? null : field.GetValue(null) as string[];
                if (values == null) return;
                // The ".cctor()" key selects the translations recorded for the type's static
                // constructor.
                if (!Table.OriginalsByMethod.TryGetValue(typeName + "::.cctor()", out var originals)) return;
                for (var i = 0; i < values.Length; i++) {
                    // Elements are overwritten in place in the shared array, so every reader of
                    // the field sees the new text; strings with no table entry stay unchanged.
                    if (originals.TryGetValue(values[i], out var replacement)) values[i] = replacement;
                }
            } catch (Exception ex) {
                if (log != null) log.LogWarning("汉化：无法修正静态文本 " + typeName + "." + fieldName + "：" + ex.Message);
            }
        }

        private static void FixDictionaryValues(Assembly mod, string typeName, string fieldName, ManualLogSource log) {
            try {
                var type = mod.GetType(typeName);
                var field = type == null ? null : type.GetField(fieldName, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                var values = field == null ? null : field.GetValue(null) as IDictionary;
                if (values == null) return;
                if (!Table.OriginalsByMethod.TryGetValue(typeName + "::.cctor()", out var originals)) return;
                // The keys are copied out first because assigning through the dictionary while
                // enumerating its Keys can invalidate that enumerator.
                var keys = new object[values.Count];
                values.Keys.CopyTo(keys, 0);
                foreach (var key in keys) {
                    var original = values[key] as string;
                    // Only values are translated; keys stay as they are, so lookups by key keep
                    // working.
                    if (original != null && originals.TryGetValue(original, out var replacement) && replacement != original) {
                        values[key] = replacement;
                    }
                }
            } catch (Exception ex) {
                if (log != null) log.LogWarning("汉化：无法修正静态文本 " + typeName + "." + fieldName + "：" + ex.Message);
            }
        }

        private static void FixTupleArray(Assembly mod, string typeName, string fieldName, ManualLogSource log) {
            try {
                var type = mod.GetType(typeName);
                var field = type == null ? null : type.GetField(fieldName, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                var values = field == null ? null : field.GetValue(null) as Array;
                // GetValue(i) and SetValue(x, i) below need a one-dimensional array, hence the
                // rank check.
                if (values == null || values.Rank != 1) return;
                var elementType = values.GetType().GetElementType();
                var first = elementType == null ? null : elementType.GetField("Item1");
                var second = elementType == null ? null : elementType.GetField("Item2");
                // Only element types exposing string fields Item1 and Item2 are handled, such as a
                // tuple of two strings; anything else is left alone.
                if (first == null || second == null || first.FieldType != typeof(string) || second.FieldType != typeof(string)) return;
                if (!Table.OriginalsByMethod.TryGetValue(typeName + "::.cctor()", out var originals)) return;
                for (var i = 0; i < values.Length; i++) {
                    var item = values.GetValue(i);
                    var original = second.GetValue(item) as string;
                    if (original != null && originals.TryGetValue(original, out var replacement) && replacement != original) {
                        // A new element is built from the old Item1 plus the replacement and
                        // stored back, because GetValue returns a boxed copy of a value-type
                        // element, and changing that copy would leave the array untouched.
                        values.SetValue(Activator.CreateInstance(elementType, new object[] { first.GetValue(item), replacement }), i);
                    }
                }
            } catch (Exception ex) {
                if (log != null) log.LogWarning("汉化：无法修正静态文本 " + typeName + "." + fieldName + "：" + ex.Message);
            }
        }
    }
}
