using System.Collections.Generic;
using HarmonyLib;

namespace Belrilor.Features
{
    [HarmonyPatch]
    internal static class KeepFoodOnDeath
    {
        [HarmonyPatch(typeof(Player), nameof(Player.OnDeath))]
        [HarmonyPrefix]
        private static void Player_OnDeath_Prefix(Player __instance, out List<Player.Food> __state)
        {
            // GetFoods() hands out the live list rather than a copy, so without a snapshot there would
            // be nothing left to put back once dying has emptied it.
            __state = new List<Player.Food>(__instance.GetFoods());
        }

        [HarmonyPatch(typeof(Player), nameof(Player.OnDeath))]
        [HarmonyPostfix]
        private static void Player_OnDeath_Postfix(Player __instance, List<Player.Food> __state)
        {
            // When the toggle is off, the snapshot is discarded and death empties food as usual.
            if (!BelrilorPlugin.Cfg.KeepFoodOnDeathEnabled.Value || __state.Count == 0)
                return;

            // Only restore into an empty list, so no food is ever doubled.
            List<Player.Food> foods = __instance.GetFoods();
            // If anything refilled the list during death, the snapshot is not added on top.
            if (foods.Count != 0)
                return;

            foods.AddRange(__state);
        }
    }
}
