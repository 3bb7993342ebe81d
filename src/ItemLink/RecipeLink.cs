/*
 * Adds a middle-click handler to each recipe entry as the crafting list is filled, reading the
 * entry's element from the GUI's private recipe list by reflection. A click builds a chat line of
 * ingredient labels joined by " + ", or by " / " when one ingredient suffices. It then appends " =
 * " and the result, and makes a fresh item for each label in the same order. The line and the
 * items go to LinkNetwork.Send, which needs that order to match labels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace Belrilor.Features.ItemLink
{
    /// <summary>Middle-click a recipe in a crafting station's list to post its ingredients and its result in chat
    /// as links.</summary>
    [HarmonyPatch]
    internal static class RecipeLink
    {
        /// <summary>
        /// RecipeDataPair is a private nested type, so both members are looked up by name and read
        /// through reflection.
        /// </summary>
        static readonly FieldInfo AvailableRecipes = AccessTools.Field(typeof(InventoryGui), "m_availableRecipes");
        static readonly PropertyInfo PairElement =
            AccessTools.Property(AccessTools.Inner(typeof(InventoryGui), "RecipeDataPair"), "InterfaceElement");

        [HarmonyPatch(typeof(InventoryGui), "AddRecipeToList")]
        [HarmonyPostfix]
        static void InventoryGui_AddRecipeToList_Postfix(InventoryGui __instance, Recipe recipe, ItemDrop.ItemData item)
        {
            // AddRecipeToList has just added this recipe to the list, so the pair it created - with the element holding
            // the displayed result and name - is the last one in it.
            var data = (IList)AvailableRecipes.GetValue(__instance);
            GameObject gameObject = data != null && data.Count > 0 ? (GameObject)PairElement.GetValue(data[data.Count - 1]) : null;
            if (gameObject == null) return;

            var clickHandler = gameObject.GetComponent<UIInputHandler>();
            // An existing handler on the element is reused; otherwise one is added.
            if (clickHandler == null) clickHandler = gameObject.AddComponent<UIInputHandler>();
            // The closure keeps this call's recipe and upgrade item, so a click posts the entry as
            // it was listed.
            clickHandler.m_onMiddleDown += _ => OnMiddleDown(recipe, item);
        }

        static void OnMiddleDown(Recipe recipe, ItemDrop.ItemData upgrading)
        {
            Player player = Player.m_localPlayer;
            if (!ItemLinkFeature.Enabled || player == null || recipe == null || recipe.m_item == null) return;

            ItemDrop.ItemData.SharedData sharedData = recipe.m_item.m_itemData.m_shared;
            // Crafting yields level 1, and upgrading yields one level above the item; for example,
            // a level 2 item gives 3.
            int quality = upgrading != null ? upgrading.m_quality + 1 : 1;
            CraftingStation currentCraftingStation = player.GetCurrentCraftingStation();
            bool isUpgraderList = currentCraftingStation != null && currentCraftingStation.m_upgrader;
            // Past the item's top level nothing is posted, except in an upgrader station's list.
            if (quality > sharedData.m_maxQuality && !isUpgraderList) return;

            var links = new List<ValueTuple<string, ItemDrop.ItemData>>();
            var text = new StringBuilder();
            string separator = recipe.m_requireOnlyOneIngredient ? " / " : " + ";

            foreach (Piece.Requirement requirement in recipe.m_resources)
            {
                // Only requirements of the list's kind count: upgrader resources in an upgrader
                // list, regular ones otherwise.
                if (requirement.m_resItem == null || requirement.m_upgraderResource != isUpgraderList) continue;
                // For recipes where any one ingredient suffices, materials the player does not
                // know are left out of the line.
                if (recipe.m_requireOnlyOneIngredient && !player.IsKnownMaterial(requirement.m_resItem.m_itemData.m_shared.m_name)) continue;

                // The amount is taken at the target level, and ingredients that need none at that
                // level are skipped.
                int amount = requirement.GetAmount(quality);
                if (amount <= 0) continue;

                if (text.Length > 0) text.Append(separator);
                Append(text, links, FromPrefab(requirement.m_resItem, 1, 0), amount);
            }
            // With no ingredient link there is no line to post.
            if (links.Count == 0) return;

            text.Append(" = ");
            // The result keeps the upgraded item's variant, so its tooltip shows the upgraded
            // item's variant.
            Append(text, links, FromPrefab(recipe.m_item, quality, upgrading != null ? upgrading.m_variant : 0), recipe.m_amount);

            LinkNetwork.Send(text.ToString(), links);
        }

        static void Append(StringBuilder text, List<ValueTuple<string, ItemDrop.ItemData>> links, ItemDrop.ItemData item, int amount)
        {
            // The amount stays outside the label, so the label matches the linked item.
            string name = LinkNetwork.Label(item, false);
            links.Add((name, item));
            text.Append(name);
            // For example, an ingredient needing 10 adds "[name] x10" to the text while its link
            // label stays "[name]".
            if (amount > 1) text.Append(" x").Append(amount);
        }

        /// <summary>A fresh item from the prefab at the given quality and variant, at full durability.</summary>
        static ItemDrop.ItemData FromPrefab(ItemDrop prefab, int quality, int variant)
        {
            ItemDrop.ItemData data = prefab.m_itemData.Clone();
            data.m_dropPrefab = prefab.gameObject;
            data.m_stack = 1;
            data.m_quality = quality;
            data.m_variant = variant;
            data.m_worldLevel = Game.m_worldLevel;
            // Durability is set last, after quality and world level, and read from this item.
            data.m_durability = data.GetMaxDurability();
            return data;
        }
    }
}
