/*
 * Runs a Harmony postfix on CraftingStation.Interact that, for the local player at a station able
 * to repair, starts a coroutine on the plugin object. The coroutine calls the inventory GUI's
 * private RepairOneItem once per step until nothing repairable is left. Both private methods are
 * bound once as delegates. The _running field holds the active loop, so a new interaction stops
 * the previous one first, and the loop clears the field when it ends.
 */
using HarmonyLib;
using System;
using System.Collections;
using UnityEngine;

namespace Belrilor.Features
{
    // Interacting with a crafting station that can repair repairs everything at once.
    [HarmonyPatch]
    internal static class AutoRepair
    {
        private static readonly Func<InventoryGui, bool> HaveRepairableItems =
            AccessTools.MethodDelegate<Func<InventoryGui, bool>>(
                AccessTools.Method(typeof(InventoryGui), "HaveRepairableItems"));
        private static readonly Action<InventoryGui> RepairOneItem =
            AccessTools.MethodDelegate<Action<InventoryGui>>(
                AccessTools.Method(typeof(InventoryGui), "RepairOneItem"));

        private static Coroutine _running;

        [HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.Interact))]
        [HarmonyPostfix]
        private static void CraftingStation_Interact_Postfix(
            CraftingStation __instance, Humanoid user, bool repeat)
        {
            // Repeated interact calls are ignored, so only the first one can start a loop.
            if (repeat || !BelrilorPlugin.Cfg.AutoRepairEnabled.Value) return;
            if (!__instance.m_canRepair) return;

            Player player = Player.m_localPlayer;
            if (player == null || user != player) return;
            // Goes on only if the original Interact left this station as the player's current one;
            // RepairAll checks the same thing on every step.
            if (player.GetCurrentCraftingStation() != __instance) return;

            if (_running != null)
                BelrilorPlugin.Instance.StopCoroutine(_running);
            _running = BelrilorPlugin.Instance.StartCoroutine(RepairAll(__instance));
        }

        private static IEnumerator RepairAll(CraftingStation station)
        {
            int repaired = 0;
            // The cap of 100 bounds the loop even if HaveRepairableItems keeps returning true.
            while (repaired < 100)
            {
                var gui = InventoryGui.instance;
                var player = Player.m_localPlayer;
                // Re-read on every pass because the wait below lets the menu close or the player
                // walk off, and any such change ends the loop.
                if (gui == null || player == null || !InventoryGui.IsVisible()) break;
                if (player.GetCurrentCraftingStation() != station) break;
                if (!HaveRepairableItems(gui)) break;

                RepairOneItem(gui);
                repaired++;

                float delay = BelrilorPlugin.Cfg.AutoRepairDelay.Value;
                // With a delay of zero or less nothing is yielded, so every repair happens within
                // one frame.
                if (delay > 0f)
                    yield return new WaitForSeconds(delay);
            }

            // For example, 3 repairs show "Repaired 3 items", while a single repair shows nothing.
            if (repaired > 1 && Player.m_localPlayer != null)
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.Center,
                    $"Repaired {repaired} items");
            }
            _running = null;
        }
    }
}
