/*
 * Multiplies the max stack size of chosen stackable items: names in a comma-separated setting,
 * foods, and anything that recipes, cooking stations or smelters turn into a food. ApplyAll runs
 * after ObjectDB.Awake and CopyOtherDB and on related setting changes. It rebuilds the
 * food-ingredient set, records each prefab's original limit in VanillaStack the first time it sees
 * that prefab, then rewrites the limit on ObjectDB prefabs, live world drops and local inventory
 * items. New drops are handled in ItemDrop.Awake. A transpiler swaps the limit read in one
 * Inventory.AddItem overload for LoadLimit.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace Belrilor.Features
{
    // Raises item stack sizes for listed items, foods and food ingredients,
    // applied to the ObjectDB prefabs and to every ItemData instance found.
    [HarmonyPatch]
    internal static class BiggerStacks
    {
        /// <summary>
        /// Read by reflection as a static list; the type pattern in ApplyAll skips the pass if the
        /// field is missing or holds something else.
        /// </summary>
        private static readonly FieldInfo LoadedItems =
            AccessTools.Field(typeof(ItemDrop), "s_instances");
        /// <summary>
        /// Used only to match the ldfld operand in the transpiler below.
        /// </summary>
        private static readonly FieldInfo MaxStackSize =
            AccessTools.Field(typeof(ItemDrop.ItemData.SharedData), nameof(ItemDrop.ItemData.SharedData.m_maxStackSize));

        /// <summary>
        /// Keyed by prefab name and written once per name, so each later call starts from the first
        /// value seen rather than an already multiplied one. For example, a limit of 50 with
        /// multiplier 4 becomes 200, and switching the feature off writes back 50.
        /// </summary>
        private static readonly Dictionary<string, int> VanillaStack = new Dictionary<string, int>();
        /// <summary>
        /// _items caches the parsed list, and _parsedItemsSource is the setting text it came from,
        /// so the text is split again only when it changes.
        /// </summary>
        private static HashSet<string> _items = new HashSet<string>();
        private static string _parsedItemsSource;

        // Prefab names of everything that can be crafted, cooked or smelted
        // into a food. Recomputed from the ObjectDB recipes and stations
        // whenever the limits are applied.
        private static HashSet<string> FoodIngredients = new HashSet<string>();

        /// <summary>
        /// A change to any of these five settings reapplies the limits right away.
        /// </summary>
        internal static void Init()
        {
            BelrilorPlugin.Cfg.BiggerStacksEnabled.SettingChanged += (_, __) => ApplyAll();
            BelrilorPlugin.Cfg.BiggerStacksMultiplier.SettingChanged += (_, __) => ApplyAll();
            BelrilorPlugin.Cfg.BiggerStacksIncludeFood.SettingChanged += (_, __) => ApplyAll();
            BelrilorPlugin.Cfg.BiggerStacksIncludeFoodIngredients.SettingChanged += (_, __) => ApplyAll();
            BelrilorPlugin.Cfg.BiggerStacksItems.SettingChanged += (_, __) => ApplyAll();
        }

        /// <summary>
        /// Priority.Last runs this after other postfixes on the same method, so items they add are
        /// included.
        /// </summary>
        [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        private static void ObjectDBAwakePostfix() => ApplyAll();

        [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB))]
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        private static void CopyOtherDBPostfix() => ApplyAll();

        // New drops pick up the current limit.
        [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.Awake))]
        [HarmonyPostfix]
        private static void ItemDropAwakePostfix(ItemDrop __instance)
        {
            // Does nothing for a prefab until ApplyAll has recorded its vanilla limit.
            Apply(__instance.m_itemData);
        }

        // Stands in for the m_maxStackSize read in the inventory's AddItem
        // overload: stacking items are no longer clipped, non-stacking items
        // keep their limit.
        private static int LoadLimit(ItemDrop.ItemData.SharedData shared)
        {
            // For example, a limit of 50 yields int.MaxValue, while a limit of 1 or 0 is returned
            // as is.
            return shared.m_maxStackSize > 1 ? int.MaxValue : shared.m_maxStackSize;
        }

        private static void ApplyAll()
        {
            ObjectDB db = ObjectDB.instance;
            // A setting can change before ObjectDB exists; the Awake postfix applies it later.
            if (db == null) return;
            // Runs before the loop because Apply reads FoodIngredients.
            FindFoodIngredients(db);

            foreach (GameObject prefab in db.m_items)
            {
                var item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (item == null) continue;
                // Recorded before Apply, so the first call stores the untouched value.
                if (!VanillaStack.ContainsKey(prefab.name)) VanillaStack[prefab.name] = item.m_itemData.m_shared.m_maxStackSize;
                Apply(item.m_itemData, prefab.name);
            }

            // Drops that already exist in the world.
            if (LoadedItems?.GetValue(null) is List<ItemDrop> instances)
            {
                foreach (ItemDrop item in instances)
                    if (item != null) Apply(item.m_itemData);
            }

            // Items already in the local player's inventory.
            var inventory = Player.m_localPlayer != null ? Player.m_localPlayer.GetInventory() : null;
            if (inventory != null)
            {
                foreach (ItemDrop.ItemData item in inventory.GetAllItems())
                    Apply(item);
            }
        }

        private static void Apply(ItemDrop.ItemData item)
        {
            // Items without a drop prefab have no name to look up and are left alone.
            if (item?.m_dropPrefab != null) Apply(item, item.m_dropPrefab.name);
        }

        // Sets the limit from the vanilla value, raised or restored depending
        // on the settings. Non-stacking items are untouched.
        private static void Apply(ItemDrop.ItemData item, string prefabName)
        {
            // Leaves unknown prefabs alone, and also prefabs whose vanilla limit is 1 or less, so
            // items that don't stack are never raised.
            if (item?.m_shared == null || !VanillaStack.TryGetValue(prefabName, out int vanilla) || vanilla <= 1) return;
            bool on = BelrilorPlugin.Cfg.BiggerStacksEnabled.Value &&
                      (IsListed(prefabName) ||
                       (BelrilorPlugin.Cfg.BiggerStacksIncludeFood.Value && IsFood(item.m_shared)) ||
                       (BelrilorPlugin.Cfg.BiggerStacksIncludeFoodIngredients.Value && FoodIngredients.Contains(prefabName)));
            // For example, a listed item with vanilla 20 and multiplier 3 gets 60. With the
            // feature off, or when no rule matches, 20 is written back.
            item.m_shared.m_maxStackSize = on ? vanilla * BelrilorPlugin.Cfg.BiggerStacksMultiplier.Value : vanilla;
        }

        // Walks recipes and the cooking stations and smelters among build
        // pieces, filling in FoodIngredients with everything that leads to a food.
        private static void FindFoodIngredients(ObjectDB db)
        {
            // Each link is (source prefab, produced prefab).
            var links = new List<KeyValuePair<string, string>>();
            // Each required resource is linked to the recipe's output; disabled recipes and
            // recipes with no output are skipped.
            foreach (Recipe recipe in db.m_recipes)
            {
                if (recipe == null || !recipe.m_enabled || recipe.m_item == null) continue;
                foreach (Piece.Requirement req in recipe.m_resources)
                    if (req?.m_resItem != null)
                        links.Add(new KeyValuePair<string, string>(req.m_resItem.name, recipe.m_item.name));
            }

            // Several build tools can share piece prefabs; the set makes sure each piece is
            // scanned only once.
            var stationPieces = new HashSet<GameObject>();
            foreach (GameObject prefab in db.m_items)
            {
                ItemDrop item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                PieceTable table = item != null ? item.m_itemData.m_shared.m_buildPieces : null;
                if (table == null) continue;
                foreach (GameObject piecePrefab in table.m_pieces)
                {
                    if (piecePrefab == null || !stationPieces.Add(piecePrefab)) continue;
                    // GetComponentInChildren also finds stations on the piece's child objects.
                    var cooker = piecePrefab.GetComponentInChildren<CookingStation>();
                    if (cooker != null)
                        links.AddRange(cooker.m_conversion
                            .Where(c => c?.m_from != null && c.m_to != null)
                            .Select(c => new KeyValuePair<string, string>(c.m_from.name, c.m_to.name)));
                    var smelter = piecePrefab.GetComponentInChildren<Smelter>();
                    if (smelter != null)
                        links.AddRange(smelter.m_conversion
                            .Where(c => c?.m_from != null && c.m_to != null)
                            .Select(c => new KeyValuePair<string, string>(c.m_from.name, c.m_to.name)));
                }
            }

            // Starting from the foods themselves, follow the links backwards
            // until nothing new is found.
            var foods = new HashSet<string>(
                db.m_items.Select(p => p != null ? p.GetComponent<ItemDrop>() : null)
                    .Where(d => d != null && IsFood(d.m_itemData.m_shared))
                    .Select(d => d.name));
            // Holds only names that weren't foods to begin with. foods.Add returns false for a
            // name already present, so a food used to make another food is not added.
            var added = new HashSet<string>();
            bool grew = true;
            // Repeats until a pass adds nothing, so chains of any length are followed. For
            // example, if A cooks into food F and B is crafted into A, one pass adds A and the
            // same or a later pass adds B. This ends because each name can be added only once.
            while (grew)
            {
                grew = false;
                foreach (KeyValuePair<string, string> link in links)
                    if (foods.Contains(link.Value) && foods.Add(link.Key))
                    {
                        added.Add(link.Key);
                        grew = true;
                    }
            }

            // Replaced and logged only when the set differs, so repeated calls with unchanged
            // recipes log nothing.
            if (!added.SetEquals(FoodIngredients))
            {
                FoodIngredients = added;
                BelrilorPlugin.Log.LogInfo($"BiggerStacks food ingredients ({added.Count}): {string.Join(", ", added.OrderBy(n => n))}");
            }
        }

        private static bool IsListed(string prefabName)
        {
            string listSource = BelrilorPlugin.Cfg.BiggerStacksItems.Value;
            if (listSource != _parsedItemsSource)
            {
                // Entries are trimmed and matched ignoring case, and blank entries are dropped.
                _items = new HashSet<string>(
                    listSource.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0),
                    System.StringComparer.OrdinalIgnoreCase);
                _parsedItemsSource = listSource;
            }
            return _items.Contains(prefabName);
        }

        private static bool IsFood(ItemDrop.ItemData.SharedData shared)
        {
            // A food is a consumable with a positive health, stamina or eitr value; a consumable
            // with all three at zero does not count.
            return shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable
                && (shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f);
        }

        [HarmonyPatch]
        private static class KeepStacksOnLoad
        {
            /// <summary>
            /// Takes the first non-public instance AddItem with more than two parameters whose
            /// first two are int; First throws if no overload matches.
            /// </summary>
            private static MethodBase TargetMethod()
            {
                return typeof(Inventory)
                    .GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                    .First(m =>
                    {
                        ParameterInfo[] parameters = m.GetParameters();
                        return m.Name == "AddItem" && parameters.Length > 2
                            && parameters[0].ParameterType == typeof(int)
                            && parameters[1].ParameterType == typeof(int);
                    });
            }

            /// <summary>
            /// Each ldfld of m_maxStackSize becomes a call to LoadLimit. The SharedData reference
            /// already on the stack becomes its argument, so the stack shape stays the same.
            /// MoveLabelsFrom keeps branch targets pointing at the replacement.
            /// </summary>
            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                foreach (CodeInstruction instruction in instructions)
                {
                    if (instruction.opcode == OpCodes.Ldfld && Equals(instruction.operand, MaxStackSize))
                    {
                        yield return new CodeInstruction(OpCodes.Call,
                                AccessTools.Method(typeof(BiggerStacks), nameof(LoadLimit)))
                            .MoveLabelsFrom(instruction);
                    }
                    else
                    {
                        yield return instruction;
                    }
                }
            }
        }
    }
}
