// Replacement for HarmonyX's Harmony.UnpatchSelf (BepInEx ships HarmonyX; Lib.Harmony lacks it): removes only this id's patches.
namespace HarmonyLib
{
    public static class HarmonySelfExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
