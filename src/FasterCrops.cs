/*
 * Harmony postfix that divides the grow time returned by Plant.GetGrowTime by the configured
 * multiplier.
 */
using HarmonyLib;

namespace Belrilor.Features
{
    // Divides plant grow time by the configured multiplier.
    [HarmonyPatch(typeof(Plant), nameof(Plant.GetGrowTime))]
    internal static class FasterCrops
    {
        [HarmonyPostfix]
        private static void Postfix(ref float __result)
        {
            if (!BelrilorPlugin.Cfg.FasterCropsEnabled.Value) return;
            float multiplier = BelrilorPlugin.Cfg.FasterCropsSpeedMultiplier.Value;
            // For example, 3000 with multiplier 2 becomes 1500; a multiplier of zero or less
            // leaves the time unchanged.
            if (multiplier > 0f) __result /= multiplier;
        }
    }
}
