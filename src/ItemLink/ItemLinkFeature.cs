using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Belrilor.Features.ItemLink
{
    /// <summary>
    /// Middle-click an item in your inventory to post it in chat as a link.
    ///
    /// Middle-click a recipe in a crafting station's list to do the same with its ingredients and
    /// result: hovering a label shows the matching item's tooltip, with its own quality and variant.
    /// </summary>
    [HarmonyPatch]
    internal static class ItemLinkFeature
    {
        /// <summary>
        /// Read on every use, so toggling the config takes effect without a restart.
        /// </summary>
        internal static bool Enabled => BelrilorPlugin.Cfg.ItemLinkEnabled.Value;

        // UpdateGui rebuilds the grid's elements when its size changes; the new elements get the
        // middle-click handler.
        static readonly AccessTools.FieldRef<InventoryGrid, int> GridWidth =
            AccessTools.FieldRefAccess<InventoryGrid, int>("m_width");
        static readonly AccessTools.FieldRef<InventoryGrid, int> GridHeight =
            AccessTools.FieldRefAccess<InventoryGrid, int>("m_height");
        static readonly AccessTools.FieldRef<InventoryGrid, List<InventoryElement>> GridElements =
            AccessTools.FieldRefAccess<InventoryGrid, List<InventoryElement>>("m_elements");

        static readonly Func<InventoryGrid, GameObject, Vector2i> GetButtonPos =
            AccessTools.MethodDelegate<Func<InventoryGrid, GameObject, Vector2i>>(
                AccessTools.Method(typeof(InventoryGrid), "GetButtonPos"));

        [HarmonyPatch(typeof(Game), "Start")]
        [HarmonyPostfix]
        static void Game_Start_Postfix()
        {
            ChatLinks.Clear();
            LinkNetwork.Register();
        }

        [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
        [HarmonyPrefix]
        static void InventoryGrid_UpdateGui_Prefix(InventoryGrid __instance, out Vector2i __state)
        {
            // The size before UpdateGui runs, which the postfix compares against to detect a
            // rebuild.
            __state = new Vector2i(GridWidth(__instance), GridHeight(__instance));
        }

        [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
        [HarmonyPostfix]
        static void InventoryGrid_UpdateGui_Postfix(InventoryGrid __instance, Vector2i __state)
        {
            // Handlers are only attached when the size changed. Unchanged elements already carry
            // one, and attaching again would post the link twice per click.
            if (__state.x == GridWidth(__instance) && __state.y == GridHeight(__instance)) return;

            foreach (InventoryElement element in GridElements(__instance))
            {
                UIInputHandler input = element != null ? element.GetComponentInChildren<UIInputHandler>() : null;
                // The lambda captures the grid, so the position is resolved at click time from the
                // element that was clicked.
                if (input != null) input.m_onMiddleDown += handler => OnMiddleDown(__instance, handler);
            }
        }

        static void OnMiddleDown(InventoryGrid grid, UIInputHandler clickHandler)
        {
            if (!Enabled || grid == null || clickHandler == null) return;
            GameObject element = clickHandler.gameObject;
            Vector2i pos = GetButtonPos(grid, element);
            var inventory = grid.GetInventory();
            var item = inventory != null ? inventory.GetItemAt(pos.x, pos.y) : null;
            if (item != null) LinkNetwork.Send(item);
        }
    }
}
