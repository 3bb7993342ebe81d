using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace Belrilor.Features
{
    /// <summary>
    /// Stations of one kind processing at different speeds is the one game rule we cannot split with
    /// a caller filter: the cook time and the smelting tick are parameters of code that is shared by
    /// every station of that kind, not properties of the piece. So the whole kind runs at a multiple
    /// of its duration for as long as the toggle is on. Each update method runs to completion within
    /// the one frame, so nothing can observe the duration mid-update and the scale is put straight back.
    /// </summary>
    [HarmonyPatch]
    internal static class FasterStations
    {
        private static readonly FieldInfo CookTimeField =
            AccessTools.Field(typeof(CookingStation.ItemConversion), nameof(CookingStation.ItemConversion.m_cookTime));
        private static readonly MethodInfo OvercookFactorMethod =
            AccessTools.Method(typeof(FasterStations), nameof(OvercookFactor));

        // The multiplier the current CookingStation.UpdateCooking runs at, read by OvercookFactor; zero
        // outside that call. Written or read only on the game's single thread.
        private static float s_cookingMultiplier;

        /// <summary>
        /// The multiplier for right now. Zero means unchanged: the toggle is off, or the value made no
        /// sense, and the methods scale by x1 rather than by whatever a bad value is parsed as.
        /// </summary>
        private static float Multiplier()
        {
            if (!BelrilorPlugin.Cfg.FasterStationsEnabled.Value)
                return 0f;
            float m = BelrilorPlugin.Cfg.FasterStationsSpeedMultiplier.Value;
            return m > 0f ? m : 0f;
        }

        // -- Smelters, blast furnaces and windmills ------------------------------------------------
        // They all share Smelter.UpdateSmelter and its one timer, m_secPerProduct.

        [HarmonyPatch(typeof(Smelter), nameof(Smelter.UpdateSmelter))]
        [HarmonyPrefix]
        private static void Smelter_Prefix(Smelter __instance, out float __state)
        {
            // The original is saved before the check, so the postfix always writes back a value,
            // and an unchanged value when the toggle is off.
            __state = __instance.m_secPerProduct;
            float m = Multiplier();
            // Dividing the seconds per product by the multiplier speeds production: at x2, a 30 s
            // product takes 15 s.
            if (m > 0f)
                __instance.m_secPerProduct = __state / m;
        }

        [HarmonyPatch(typeof(Smelter), nameof(Smelter.UpdateSmelter))]
        [HarmonyPostfix]
        private static void Smelter_Postfix(Smelter __instance, float __state)
        {
            // Restored every call, so the prefab value is never left scaled and a toggle change
            // takes effect on the next update without drift.
            __instance.m_secPerProduct = __state;
        }

        // -- Spits, and every cooking station in the modpack that is one -----------------------------
        // Both spits are plain CookingStations, and anything else built on CookingStation gets this
        // too. CookingStation.UpdateCooking runs to completion within a single frame, so the cook
        // times (and the overcook factor below) are put back straight afterwards.

        /// <summary>The factor the cook time is multiplied by to find when an item burns: 2 when
        /// unchanged, otherwise 1 plus the multiplier.</summary>
        private static float OvercookFactor()
        {
            // With a multiplier of 4, a 20 s cook is cut to 5 s and burns at 5 * 5 = 25 s, leaving
            // the vanilla 20 s between done and burnt.
            return s_cookingMultiplier > 0f ? 1f + s_cookingMultiplier : 2f;
        }

        [HarmonyPatch(typeof(CookingStation), nameof(CookingStation.UpdateCooking))]
        [HarmonyPrefix]
        private static void CookingStation_Prefix(CookingStation __instance, out float __state)
        {
            // Stored for OvercookFactor, which the transpiled body calls during this same update.
            s_cookingMultiplier = Multiplier();
            // The postfix undoes exactly the division made here, even if the setting changes
            // during the call.
            __state = s_cookingMultiplier;
            if (__state <= 0f)
                return;
            // The conversions belong to the station's shared list, so every station of that prefab
            // would see the shortened times if they were not put back.
            foreach (CookingStation.ItemConversion it in __instance.m_conversion)
                it.m_cookTime /= __state;
        }

        [HarmonyPatch(typeof(CookingStation), nameof(CookingStation.UpdateCooking))]
        [HarmonyPostfix]
        private static void CookingStation_Postfix(CookingStation __instance, float __state)
        {
            // Cleared first, so OvercookFactor falls back to 2 outside UpdateCooking even when
            // nothing was scaled.
            s_cookingMultiplier = 0f;
            if (__state <= 0f)
                return;
            // Multiplying by the same value restores the cook time up to float rounding.
            foreach (CookingStation.ItemConversion it in __instance.m_conversion)
                it.m_cookTime *= __state;
        }

        /// <summary>
        /// The `cookTime * 2f` that marks when an item overcooks and burns. Replacing the 2 with
        /// <see cref="OvercookFactor"/> keeps the time between done and burnt at the vanilla cook time
        /// instead of letting it shrink along with the cooking.
        /// </summary>
        [HarmonyPatch(typeof(CookingStation), nameof(CookingStation.UpdateCooking))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> CookingStation_Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);
            bool patched = false;
            // The match needs three instructions in a row: the cook time load, the constant 2 and
            // the multiply.
            for (int i = 0; i + 2 < code.Count; i++)
            {
                if (!code[i].LoadsField(CookTimeField))
                    continue;
                if (code[i + 1].opcode != OpCodes.Ldc_R4)
                    continue;

                // Only the literal 2 is replaced, so other float constants right after a cook time
                // load are left alone.
                if (!(code[i + 1].operand is float factor) || factor != 2f)
                    continue;
                if (code[i + 2].opcode != OpCodes.Mul)
                    continue;

                // The call pushes a float just as the ldc.r4 did, so the stack and the following
                // mul stay valid.
                code[i + 1] = new CodeInstruction(OpCodes.Call, OvercookFactorMethod);
                patched = true;
                // Only the first match is patched, which is the overcook comparison.
                break;
            }

            // Without a match, the method still runs, but the burn window shrinks along with the
            // cook time.
            if (!patched)
                BelrilorPlugin.Log.LogWarning("FasterStations: overcook check not found in CookingStation.UpdateCooking; items will burn faster too.");
            return code;
        }

        // -- Fermenters -------------------------------------------------------------------------

        [HarmonyPatch(typeof(Fermenter), nameof(Fermenter.GetStatus))]
        [HarmonyPrefix]
        private static void Fermenter_Prefix(Fermenter __instance, out float __state)
        {
            // GetStatus is where the fermenter compares elapsed time against the duration, so
            // scaling it here shortens fermentation.
            __state = __instance.m_fermentationDuration;
            float m = Multiplier();
            if (m > 0f)
                __instance.m_fermentationDuration = __state / m;
        }

        [HarmonyPatch(typeof(Fermenter), nameof(Fermenter.GetStatus))]
        [HarmonyPostfix]
        private static void Fermenter_Postfix(Fermenter __instance, float __state)
        {
            __instance.m_fermentationDuration = __state;
        }

        // -- Apiaries ----------------------------------------------------------------------------

        [HarmonyPatch(typeof(Beehive), nameof(Beehive.UpdateBees))]
        [HarmonyPrefix]
        private static void Beehive_Prefix(Beehive __instance, out float __state)
        {
            // Same save, divide and restore pattern as the smelter, applied to the hive's seconds
            // per unit.
            __state = __instance.m_secPerUnit;
            float m = Multiplier();
            if (m > 0f)
                __instance.m_secPerUnit = __state / m;
        }

        [HarmonyPatch(typeof(Beehive), nameof(Beehive.UpdateBees))]
        [HarmonyPostfix]
        private static void Beehive_Postfix(Beehive __instance, float __state)
        {
            __instance.m_secPerUnit = __state;
        }

        // -- Tappers -----------------------------------------------------------------------------

        [HarmonyPatch(typeof(SapCollector), nameof(SapCollector.UpdateTick))]
        [HarmonyPrefix]
        private static void SapCollector_Prefix(SapCollector __instance, out float __state)
        {
            // Same pattern for the tapper's seconds per unit.
            __state = __instance.m_secPerUnit;
            float m = Multiplier();
            if (m > 0f)
                __instance.m_secPerUnit = __state / m;
        }

        [HarmonyPatch(typeof(SapCollector), nameof(SapCollector.UpdateTick))]
        [HarmonyPostfix]
        private static void SapCollector_Postfix(SapCollector __instance, float __state)
        {
            __instance.m_secPerUnit = __state;
        }
    }
}
