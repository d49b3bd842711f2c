// Stand-in for HarmonyX's Harmony.UnpatchSelf(), written for this project: BepInEx ships
// HarmonyX, which has that member; Lib.Harmony 2.4.3, used here, does not.

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>Removes every patch made under this Harmony instance's id.</summary>
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
