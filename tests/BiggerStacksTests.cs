/*
 * Tests how stack sizes are raised. World builds a small item database with a listed item (Wood),
 * foods, and their ingredients found through a cooking station, a mill and a bread recipe. The
 * first test checks which limits grow and which items keep their own. The second changes the
 * multiplier and the enabled flag, and checks that the new limit reaches the prefab, a dropped
 * copy and a carried item. It also checks that a chest saved with a big stack keeps that stack
 * when loaded after the feature is turned off.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class BiggerStacksTests
    {
        // Wood, a sword, a trophy, meat cooked on a station of the hammer's table, barley milled into bread's flour.
        private static ObjectDB World()
        {
            // The plug-in keeps the first stack it saw per name for the run; other tests' "Wood" may differ.
            Traverse.Create(typeof(Features.BiggerStacks)).Field<Dictionary<string, int>>("VanillaStack").Value.Clear();
            var holder = new GameObject("prefabs");
            // Item and piece prefabs are parented to this inactive holder, so none of them is
            // live.
            holder.SetActive(false);
            var go = new GameObject("db");
            go.SetActive(false);
            var db = go.AddComponent<ObjectDB>();
            // Items and pieces are prefabs asleep under the inactive holder, as the game keeps them.
            GameObject Prefab(string name)
            {
                var prefab = new GameObject(name);
                prefab.transform.SetParent(holder.transform, false);
                return prefab;
            }
            ItemDrop Item(string name, int stack, float food = 0f)
            {
                GameObject prefab = Prefab(name);
                db.m_items.Add(prefab);
                var item = prefab.AddComponent<ItemDrop>();
                item.m_itemData.m_shared = new() { m_maxStackSize = stack, m_food = food, m_itemType = ItemDrop.ItemData.ItemType.Consumable };
                return item;
            }
            Item("Wood", 50);
            Item("SwordIron", 1);
            Item("TrophyDeer", 20);
            var cook = Prefab("piece_cookingstation").AddComponent<CookingStation>();
            // Raw meat becomes cooked meat, which is a food (m_food 30), at the cooking station.
            cook.m_conversion.Add(new CookingStation.ItemConversion { m_from = Item("RawMeat", 20), m_to = Item("CookedMeat", 20, 30f) });
            var mill = Prefab("windmill").AddComponent<Smelter>();
            ItemDrop flour = Item("BarleyFlour", 20);
            // Barley is milled into flour, and flour is the one resource of Bread (m_food 50).
            // This makes Barley an ingredient one step further from a food.
            mill.m_conversion.Add(new Smelter.ItemConversion { m_from = Item("Barley", 50), m_to = flour });
            var bread = ScriptableObject.CreateInstance<Recipe>();
            bread.m_item = Item("Bread", 10, 50f);
            bread.m_resources = new[] { new Piece.Requirement { m_resItem = flour } };
            db.m_recipes.Add(bread);
            // Neither station is added to the ObjectDB. They appear only as pieces of this
            // hammer's build table.
            Item("Hammer", 1).m_itemData.m_shared.m_buildPieces = new PieceTable { m_pieces = { cook.gameObject, mill.gameObject } };
            // Activating the object wakes the ObjectDB, which sets ObjectDB.instance and builds
            // its name-hash lookup for Stack.
            go.SetActive(true);
            return db;
        }

        /// <summary>
        /// Reads the limit from the prefab now registered under that name, not from an ItemDrop
        /// kept by World.
        /// </summary>
        private static int Stack(string name) => ObjectDB.instance.GetItemPrefab(name).GetComponent<ItemDrop>().m_itemData.m_shared.m_maxStackSize;

        /// <summary>
        /// With the current multiplier, Wood (listed) goes from 50 to 150, foods and ingredients go
        /// from 20 to 60 and from 50 to 150, and the sword and trophy keep 1 and 20. The log names
        /// the three ingredients, sorted.
        /// </summary>
        [Fact]
        public void ListedItemsFoodsAndIngredientsStackHigher()
        {
            World();
            Assert.Equal(new[] { 150, 60, 60, 150, 1, 20 },
                new[] { "Wood", "CookedMeat", "RawMeat", "Barley", "SwordIron", "TrophyDeer" }.Select(Stack));
            Assert.Contains("[Info:belrilor] BiggerStacks food ingredients (3): Barley, BarleyFlour, RawMeat", PluginFixture.Log);
        }

        [Fact]
        public void ChangesReachDropsAndInventoryAndLoadKeepsStacks()
        {
            GameObject wood = World().GetItemPrefab("Wood");
            var player = Player.m_localPlayer = new GameObject("carrier").AddComponent<Player>();
            // The carried stack of 40 and the chest stack of 150 are both created while the raised
            // limits are in force.
            ItemDrop.ItemData carried = player.GetInventory().AddItem(wood, 40);
            var drop = Object.Instantiate(wood, Vector3.zero, Quaternion.identity).GetComponent<ItemDrop>();
            var chest = new Inventory("chest", 5, 2);
            chest.AddItem(wood, 150);
            var pkg = new ZPackage();
            // The chest is saved before any config change, so the package holds one stack of 150.
            chest.Save(pkg);
            (int, int, int) Limits() => (Stack("Wood"), drop.m_itemData.m_shared.m_maxStackSize, carried.m_shared.m_maxStackSize);
            // The current multiplier and flag are saved here and put back in finally, because
            // other tests read the same config.
            int multiplier = BelrilorPlugin.Cfg.BiggerStacksMultiplier.Value;
            bool enabled = BelrilorPlugin.Cfg.BiggerStacksEnabled.Value;
            try
            {
                BelrilorPlugin.Cfg.BiggerStacksMultiplier.Value = 2;
                // With a multiplier of 2, Wood's 50 becomes 100 on all three: the prefab, the
                // dropped copy and the carried item.
                Assert.Equal((100, 100, 100), Limits());
                BelrilorPlugin.Cfg.BiggerStacksEnabled.Value = false;
                Assert.Equal((50, 50, 50), Limits());
                // Loading happens with the feature off, so the limit is 50, yet the loaded stack
                // stays at 150.
                chest.Load(new ZPackage(pkg.GetArray()));
                Assert.Equal(150, chest.GetAllItems()[0].m_stack);
            }
            finally
            {
                BelrilorPlugin.Cfg.BiggerStacksMultiplier.Value = multiplier;
                BelrilorPlugin.Cfg.BiggerStacksEnabled.Value = enabled;
                Object.Destroy(player.gameObject);
                Object.Destroy(drop.gameObject);
            }
        }
    }
}
