using System.Linq;
using UnityEngine;
using Xunit;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class AutoRepairTests
    {
        // A workbench, a player carrying two worn items it repairs and one worn item only a forge repairs.
        private static (GameObject world, Player player, CraftingStation bench, ItemDrop.ItemData[] items) World()
        {
            var world = new GameObject("world");
            var bench = Make<CraftingStation>(world);
            var forge = Make<CraftingStation>(world);
            var db = Make<ObjectDB>(world);
            Make<InventoryGui>(world);
            Player.m_localPlayer = Make<Player>(world);
            var items = new[] { bench, bench, forge }.Select((station, i) =>
            {
                var drop = Make<ItemDrop>(world);
                drop.m_itemData.m_shared.m_name = "item" + i;
                var recipe = ScriptableObject.CreateInstance<Recipe>();
                (recipe.m_item, recipe.m_repairStation) = (drop, station);
                db.m_recipes.Add(recipe);
                var item = drop.m_itemData.Clone();
                item.m_durability = 10f;
                Player.m_localPlayer.GetInventory().AddItem(item);
                return item;
            }).ToArray();
            return (world, Player.m_localPlayer, bench, items);
        }

        private static T Make<T>(GameObject world) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.transform.SetParent(world.transform, false);
            return go.AddComponent<T>();
        }

        private static int Worn(ItemDrop.ItemData[] items) => items.Count(i => i.m_durability < 100f);

        [Fact]
        public void OpeningAWorkbenchRepairsItsItemsOnePerDelay()
        {
            var (world, player, bench, items) = World();
            var cfg = BelrilorPlugin.Cfg;
            cfg.AutoRepairDelay.Value = 0.1f;
            try
            {
                bench.Interact(player, false, false);
                Assert.Equal(2, Worn(items));
                Time.RunFrame(0.1f);
                Assert.Equal(1, Worn(items));
                Time.RunFrame(0.1f);
                Assert.Equal(10f, items[2].m_durability);
                Assert.Equal("Repaired 2 items", MessageHud.instance.m_messages.Last());
            }
            finally
            {
                Object.Destroy(world);
            }
        }

        [Fact]
        public void RepairsOnlyWhenItShouldAndStopsWhenThePanelCloses()
        {
            var (world, player, bench, items) = World();
            var cfg = BelrilorPlugin.Cfg;
            try
            {
                cfg.AutoRepairDelay.Value = 0f;
                cfg.AutoRepairEnabled.Value = false;
                // Each case below leaves the panel open at the bench, where a repair could run.
                bench.Interact(player, false, false);
                cfg.AutoRepairEnabled.Value = true;
                bench.Interact(player, true, false);
                bench.Interact(Make<Humanoid>(world), false, false);
                bench.m_canRepair = false;
                bench.Interact(player, false, false);
                Assert.Equal(3, Worn(items));

                bench.m_canRepair = true;
                bench.Interact(player, false, false);
                Assert.Equal(1, Worn(items));
                Assert.Equal("Repaired 2 items", MessageHud.instance.m_messages.Last());

                items[0].m_durability = items[1].m_durability = 10f;
                cfg.AutoRepairDelay.Value = 0.1f;
                bench.Interact(player, false, false);
                InventoryGui.instance.Hide();
                Time.RunFrame(0.1f);
                Time.RunFrame(0.1f);
                Assert.Equal(2, Worn(items));
            }
            finally
            {
                cfg.AutoRepairEnabled.Value = true;
                cfg.AutoRepairDelay.Value = 0.1f;
                Object.Destroy(world);
            }
        }
    }
}
