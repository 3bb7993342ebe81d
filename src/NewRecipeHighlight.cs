using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Belrilor.Features
{
    /// <summary>
    /// Marks crafting recipes that were just learned and not yet looked at, with a colour that
    /// clears once the player selects the recipe. The unseen set is kept in the character's
    /// customData, so it is local to this client and saved with the character.
    /// </summary>
    [HarmonyPatch]
    internal static class NewRecipeHighlight
    {
        private const string CustomDataKey = "belrilor.unseen_recipes";

        // Name of the mark's child object, so a later pass finds it again.
        private const string MarkName = "belrilor_new";

        // Item names cannot contain a newline, so the saved set is one entry per line.
        private const char Separator = '\n';

        private static readonly FieldInfo AvailableRecipes = AccessTools.Field(typeof(InventoryGui), "m_availableRecipes");
        private static readonly System.Type RecipeDataPair = AccessTools.Inner(typeof(InventoryGui), "RecipeDataPair");
        private static readonly PropertyInfo PairRecipe = AccessTools.Property(RecipeDataPair, "Recipe");
        private static readonly PropertyInfo PairElement = AccessTools.Property(RecipeDataPair, "InterfaceElement");

        private static readonly HashSet<string> s_unseen = new HashSet<string>();

        private static Player s_loadedFor;

        // Set while the player picks a recipe by mouse or gamepad, so only their own selection in
        // SetRecipe clears a mark, not one the panel makes on its own.
        private static bool s_userSelecting;

        private static bool Enabled => BelrilorPlugin.Cfg.NewRecipeHighlightEnabled.Value;

        private static HashSet<string> Unseen(Player player)
        {
            // The cached set is reloaded whenever the player object changes, so another
            // character's set is never used.
            if (s_loadedFor != player)
            {
                s_loadedFor = player;
                s_unseen.Clear();
                if (player != null && player.m_customData.TryGetValue(CustomDataKey, out string saved) && !string.IsNullOrEmpty(saved))
                    s_unseen.UnionWith(saved.Split(Separator));
            }
            return s_unseen;
        }

        private static void Save(Player player)
        {
            if (s_unseen.Count == 0)
                player.m_customData.Remove(CustomDataKey);
            else
                player.m_customData[CustomDataKey] = string.Join(Separator.ToString(), s_unseen);
        }

        private static string RecipeKey(Recipe recipe)
        {
            return recipe != null && recipe.m_item != null ? recipe.m_item.m_itemData.m_shared.m_name : null;
        }

        // The prefix and postfix together see whether this call is the one that teaches the recipe.
        [HarmonyPatch(typeof(Player), nameof(Player.AddKnownRecipe))]
        [HarmonyPrefix]
        private static void AddKnownRecipe_Prefix(Player __instance, Recipe recipe, out bool __state)
        {
            string key = RecipeKey(recipe);
            // True means the recipe was already known, so the postfix does nothing.
            __state = key != null && __instance.IsRecipeKnown(key);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.AddKnownRecipe))]
        [HarmonyPostfix]
        private static void AddKnownRecipe_Postfix(Player __instance, Recipe recipe, bool __state)
        {
            string key = RecipeKey(recipe);
            // Only the local player's recipes are recorded, as the set is saved in their own data.
            if (__state || key == null || !Enabled || __instance != Player.m_localPlayer)
                return;

            // Only recipes that were unknown before and are known now are marked.
            if (__instance.IsRecipeKnown(key) && Unseen(__instance).Add(key))
                Save(__instance);
        }

        // The row for the recipe just added is the last entry of m_availableRecipes.
        [HarmonyPatch(typeof(InventoryGui), "AddRecipeToList")]
        [HarmonyPostfix]
        private static void AddRecipeToList_Postfix(InventoryGui __instance, Player player, Recipe recipe)
        {
            string key = RecipeKey(recipe);
            if (key == null || !Enabled || player == null || !Unseen(player).Contains(key))
                return;

            IList availableRecipes = (IList)AvailableRecipes.GetValue(__instance);
            if (availableRecipes.Count == 0)
                return;

            // Relies on AddRecipeToList having appended the new pair before this postfix runs.
            AddMark((GameObject)PairElement.GetValue(availableRecipes[availableRecipes.Count - 1]));
        }

        /// <summary>
        /// Puts a copy of the row's "selected" image, tinted in the configured colour, just beneath
        /// it; a row without one gets a plain image stretched over the whole row.
        /// </summary>
        private static void AddMark(GameObject row)
        {
            Color color = BelrilorPlugin.Cfg.NewRecipeHighlightColor.Value;

            GameObject mark;
            Transform selected = row.transform.Find("selected");
            if (selected != null)
            {
                mark = Object.Instantiate(selected.gameObject, row.transform);
                // Taking the selected image's index puts the mark just beneath it, so the selected
                // highlight still draws on top.
                mark.transform.SetSiblingIndex(selected.GetSiblingIndex());
                foreach (Image image in mark.GetComponentsInChildren<Image>(true))
                {
                    image.color = color;
                    // The mark must not take clicks meant for the row.
                    image.raycastTarget = false;
                }
            }
            else
            {
                mark = new GameObject(MarkName, typeof(RectTransform), typeof(Image));
                var rect = (RectTransform)mark.transform;
                rect.SetParent(row.transform, false);
                rect.SetAsFirstSibling();
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.offsetMin = rect.offsetMax = Vector2.zero;
                var image = mark.GetComponent<Image>();
                image.color = color;
                image.raycastTarget = false;
            }
            // The copied child is renamed so SetRecipe can find it by MarkName.
            mark.name = MarkName;
            // The copy of the selected image may be inactive, so it is switched on.
            mark.SetActive(true);
        }

        [HarmonyPatch(typeof(InventoryGui), "OnSelectedRecipe")]
        [HarmonyPrefix]
        private static void OnSelectedRecipe_Prefix()
        {
            s_userSelecting = true;
        }

        [HarmonyPatch(typeof(InventoryGui), "OnSelectedRecipe")]
        [HarmonyFinalizer]
        private static void OnSelectedRecipe_Finalizer()
        {
            // Finalizers run even when the method throws, so the flag cannot stay set.
            s_userSelecting = false;
        }

        [HarmonyPatch(typeof(InventoryGui), "UpdateRecipeGamepadInput")]
        [HarmonyPrefix]
        private static void UpdateRecipeGamepadInput_Prefix()
        {
            s_userSelecting = true;
        }

        [HarmonyPatch(typeof(InventoryGui), "UpdateRecipeGamepadInput")]
        [HarmonyFinalizer]
        private static void UpdateRecipeGamepadInput_Finalizer()
        {
            s_userSelecting = false;
        }

        // Selecting a marked recipe clears it from the set and hides the mark on every row of it.
        [HarmonyPatch(typeof(InventoryGui), "SetRecipe")]
        [HarmonyPostfix]
        private static void SetRecipe_Postfix(InventoryGui __instance, int index)
        {
            Player player = Player.m_localPlayer;
            // Selections the panel makes by itself, and negative indexes, leave the set untouched.
            if (!s_userSelecting || index < 0 || player == null)
                return;

            IList availableRecipes = (IList)AvailableRecipes.GetValue(__instance);
            if (index >= availableRecipes.Count)
                return;

            string key = RecipeKey((Recipe)PairRecipe.GetValue(availableRecipes[index]));
            // Remove returns false for recipes already seen, so nothing is saved or hidden for
            // them.
            if (key == null || !Unseen(player).Remove(key))
                return;

            Save(player);
            // One item can have several recipes, so every row for the same item name loses its
            // mark.
            foreach (object pair in availableRecipes)
            {
                if (RecipeKey((Recipe)PairRecipe.GetValue(pair)) != key)
                    continue;
                Transform mark = ((GameObject)PairElement.GetValue(pair)).transform.Find(MarkName);
                if (mark != null)
                    mark.gameObject.SetActive(false);
            }
        }
    }
}
