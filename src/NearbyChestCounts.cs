using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace Belrilor.Features
{
    /// <summary>
    /// When the NearbyChests plugin is loaded, each requirement row in the crafting panel shows the
    /// amount needed followed by the amount carried in the player's own inventory.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.SetupRequirement))]
    internal static class NearbyChestCounts
    {
        private const string NearbyChestsGuid = "NearbyChests";

        private static bool? s_nearbyChestsLoaded;
        /// <summary>
        /// Looked up once and cached, so a plugin loaded later is not noticed.
        /// </summary>
        private static bool NearbyChestsLoaded => s_nearbyChestsLoaded ?? (s_nearbyChestsLoaded = Chainloader.PluginInfos.ContainsKey(NearbyChestsGuid)).Value;

        [HarmonyPostfix]
        private static void Postfix(Transform elementRoot, Piece.Requirement req, Player player, int quality, int craftMultiplier, bool __result)
        {
            // __result is false for rows SetupRequirement did not fill, so only drawn rows are
            // rewritten.
            if (!__result || req.m_resItem == null || player == null || !BelrilorPlugin.Cfg.NearbyChestCountsEnabled.Value || !NearbyChestsLoaded)
                return;

            // The needed amount matches what vanilla shows, scaled by the craft multiplier: 3 per
            // craft at x5 shows 15.
            int amount = req.GetAmount(quality) * craftMultiplier;
            // Counts only the player's own inventory, by shared item name.
            int carried = player.GetInventory().CountItems(req.m_resItem.m_itemData.m_shared.m_name);

            var text = elementRoot.Find("res_amount").GetComponent<TMPro.TMP_Text>();
            // No wrapping and overflow allowed, so the longer text stays on one line.
            text.textWrappingMode = TMPro.TextWrappingModes.NoWrap;
            text.overflowMode = TMPro.TextOverflowModes.Overflow;
            text.text = $"{amount} <size=80%>({carried})</size>";
        }
    }
}
