/*
 * Keeps characters in water from being treated as flying by wiring Harmony patches into the
 * sentinel mod and the game, all resolved by name through reflection. A prefix on
 * FlightExemptions.ReasonFor returns a water exemption when the character is in water or covered
 * by the TFA flood. A prefix on TrueAscentState.MovementCause reports the flood or tsunami modes
 * read from room properties. Postfixes on the game's WaterZone and on the TFA WaterGravity mark
 * characters through the sentinel Environment's Mark method. Targets that are missing are skipped.
 * The reflection results for the TFA flood type, Covers, Mark and the Environment object are
 * cached in static fields.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Chinese
{
    /// <summary>
    ///     在水中或游泳时不算作飞行：接入飞行豁免、True Final Ascent 的移动原因，
    ///     以及游戏和 TFA 的水体，把水里的角色标记给哨兵的环境判定。
    /// </summary>
    internal static class FlightWaterCompat
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        private const BindingFlags AnyStatic = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;

        private static ManualLogSource _log;
        private static MethodInfo _mark;
        private static object _environment;
        private static Type _tfaFlood;
        private static MethodInfo _tfaCovers;

        internal static void Apply(Harmony harmony, Assembly mod, ManualLogSource log)
        {
            if (mod == null || harmony == null)
                return;

            // Stored for TryPatchTfa, which logs its own failures.
            _log = log;

            try
            {
                // Each patch below is applied only when its target method exists, so a missing
                // target skips just that patch.
                var reasonFor = mod.GetType("PeakSentinel.Detection.Flight.FlightExemptions")?.GetMethod("ReasonFor", AnyInstance);

                if (reasonFor != null)
                    harmony.Patch(reasonFor, prefix: new HarmonyMethod(typeof(FlightWaterCompat).GetMethod("ReasonPrefix", BindingFlags.NonPublic | BindingFlags.Static)));

                var movementCause = mod.GetType("PeakSentinel.Compat.TrueAscentState")?.GetMethod("MovementCause", AnyInstance);

                if (movementCause != null)
                    harmony.Patch(movementCause, prefix: new HarmonyMethod(typeof(FlightWaterCompat).GetMethod("MovementPrefix", BindingFlags.NonPublic | BindingFlags.Static)));

                var waterVisuals = typeof(Character).Assembly.GetType("WaterZone")?.GetMethod("UpdateCharacterVisuals", AnyInstance);

                if (waterVisuals != null)
                    harmony.Patch(waterVisuals, postfix: new HarmonyMethod(typeof(FlightWaterCompat).GetMethod("WaterVisualsPostfix", BindingFlags.NonPublic | BindingFlags.Static)));

                TryPatchTfa(harmony);
                log?.LogInfo("水中飞行兼容：已接入（isInWater + WaterZone + TFA flood/tsunami + FinalAscentFlood）。");
            }
            catch (Exception e)
            {
                log?.LogWarning("水中飞行兼容：接入失败：" + e.Message);
            }
        }

        /// <summary>
        /// Returning false with __result set makes Harmony skip the original and use this reason
        /// instead.
        /// </summary>
        private static bool ReasonPrefix(Character character, ref string __result)
        {
            if (character == null || character.data == null)
                return true;

            // The TFA check uses the character's Center position.
            if (character.data.isInWater || TfaUnderwater(character.Center))
            {
                __result = "in water / swimming";
                return false;
            }

            return true;
        }

        private static bool MovementPrefix(object __instance, Character character, ref string __result)
        {
            if (__instance == null || character == null)
                return true;

            try
            {
                var run = __instance.GetType().GetProperty("FinalAscentRun", AnyInstance)?.GetValue(__instance);

                // Applies only when FinalAscentRun exists and holds a bool that is true.
                if (!(run is bool active) || !active)
                    return true;

                var properties = PhotonNetwork.CurrentRoom == null ? null : PhotonNetwork.CurrentRoom.CustomProperties;
                // "APOW" is read first; "APOP" is used when "APOW" is absent or not a string.
                var mode = properties != null ? properties["APOW"] as string ?? properties["APOP"] as string : null;

                // Matching ignores case, while the reported reason keeps the mode's original
                // casing.
                if (!string.Equals(mode, "flood", StringComparison.OrdinalIgnoreCase) && !string.Equals(mode, "tsunami", StringComparison.OrdinalIgnoreCase))
                    return true;

                __result = "True Final Ascent: " + mode + " water";
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        private static void TryPatchTfa(Harmony harmony)
        {
            try
            {
                _tfaFlood = FindTfaFlood();

                if (_tfaFlood == null)
                    return;

                // Covers must be static and take exactly one Vector3; otherwise it stays null and
                // TfaUnderwater reports false.
                _tfaCovers = _tfaFlood.GetMethod("Covers", AnyStatic, null, new[] { typeof(Vector3) }, null);

                // The overload is chosen by having three parameters with a Character second, which
                // is why the postfix reads the positional argument __1.
                var waterGravity = _tfaFlood.GetMethods(AnyStatic).FirstOrDefault(method =>
                    method.Name == "WaterGravity" &&
                    method.GetParameters().Length == 3 &&
                    method.GetParameters()[1].ParameterType == typeof(Character));

                if (waterGravity != null)
                    harmony.Patch(waterGravity, postfix: new HarmonyMethod(typeof(FlightWaterCompat).GetMethod("TfaWaterGravityPostfix", BindingFlags.NonPublic | BindingFlags.Static)));
            }
            catch (Exception e)
            {
                _log?.LogWarning("水中飞行兼容：TFA 水体接入失败：" + e.Message);
            }
        }

        private static Type FindTfaFlood()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    // Assemblies whose GetType throws are skipped.
                    var type = assembly.GetType("TrueFinalAscent.FinalAscentFlood");

                    if (type != null)
                        return type;
                }
                catch (Exception)
                {
                }
            }

            return null;
        }

        private static bool TfaUnderwater(Vector3 position)
        {
            try
            {
                if (_tfaCovers == null)
                {
                    // While Covers is unresolved, every call scans all loaded assemblies again
                    // until the type is found.
                    _tfaFlood = _tfaFlood ?? FindTfaFlood();
                    _tfaCovers = _tfaFlood?.GetMethod("Covers", AnyStatic, null, new[] { typeof(Vector3) }, null);
                }

                // A null or non-bool result counts as not underwater.
                return _tfaCovers != null && _tfaCovers.Invoke(null, new object[] { position }) is bool covered && covered;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void TfaWaterGravityPostfix(object __1)
        {
            if (__1 is Character character)
                Mark(character);
        }

        private static void WaterVisualsPostfix(object __instance)
        {
            if (__instance == null)
                return;

            try
            {
                // Reads the private trackedCharacters dictionary and marks every Character key in
                // it.
                var tracked = __instance.GetType().GetField("trackedCharacters", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(__instance) as IDictionary;

                if (tracked == null)
                    return;

                foreach (var key in tracked.Keys)
                {
                    if (key is Character character)
                        Mark(character);
                }
            }
            catch (Exception)
            {
            }
        }

        private static void Mark(Character character)
        {
            try
            {
                // Resolved once both values are found; if the hooks type is missing, the lookup is
                // tried again on the next call.
                if (_mark == null || _environment == null)
                {
                    var hooks = ModAccess.ModAssembly?.GetType("PeakSentinel.Patches.SentinelHooks");

                    if (hooks == null)
                        return;

                    _environment = hooks.GetProperty("Environment", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                    _mark = _environment?.GetType().GetMethod("Mark", AnyInstance, null, new[] { typeof(Character), typeof(string) }, null);
                }

                // Each mark passes the fixed reason "in water".
                _mark?.Invoke(_environment, new object[] { character, "in water" });
            }
            catch (Exception)
            {
            }
        }
    }
}
