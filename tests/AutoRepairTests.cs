/*
 * Tests the automatic repair at a crafting station. Each case opens the workbench with Interact
 * and then checks how many of three items are still worn, either at once or after frames of the
 * configured delay. The constructor builds the bench, the forge, the item database and the player
 * as components of one world object. Dispose resets the two config entries the tests change and
 * destroys that object. The shared "plugin" collection keeps these tests from running alongside
 * the others that use the same plug-in config.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class AutoRepairTests : IDisposable
    {
        private readonly GameObject _world = new("world");
        private readonly Player _player;
        private readonly CraftingStation _bench;
        private readonly ItemDrop.ItemData[] _items;

        // A workbench, and a player carrying two worn items it repairs and one only a forge repairs; one object holds them all.
        public AutoRepairTests()
        {
            // The forge is a second CraftingStation on the same object, and only its identity
            // tells it apart from _bench.
            _bench = _world.AddComponent<CraftingStation>();
            var forge = _world.AddComponent<CraftingStation>();
            var db = _world.AddComponent<ObjectDB>();
            _world.AddComponent<InventoryGui>();
            _player = Player.m_localPlayer = _world.AddComponent<Player>();
            // Select is lazy, but ToArray runs it in order, so each recipe's name counts the
            // recipes added before it: item0 and item1 are repaired at _bench, and item2 at the
            // forge. All three start at durability 10.
            _items = new[] { _bench, _bench, forge }.Select(station =>
            {
                var recipe = ScriptableObject.CreateInstance<Recipe>();
                (recipe.m_item = _world.AddComponent<ItemDrop>()).m_itemData.m_shared.m_name = "item" + db.m_recipes.Count;
                recipe.m_repairStation = station;
                db.m_recipes.Add(recipe);
                var item = recipe.m_item.m_itemData.Clone();
                item.m_durability = 10f;
                _player.GetInventory().AddItem(item);
                return item;
            }).ToArray();
        }

        /// <summary>
        /// Restores the enabled flag and the 0.1 delay that the tests change, so the next test in
        /// the collection starts from the same settings.
        /// </summary>
        public void Dispose()
        {
            BelrilorPlugin.Cfg.AutoRepairEnabled.Value = true;
            BelrilorPlugin.Cfg.AutoRepairDelay.Value = 0.1f;
            Object.Destroy(_world);
        }

        /// <summary>
        /// An item counts as repaired only once its durability reaches 100 or more. Starting from
        /// 10, every unrepaired item counts as worn.
        /// </summary>
        private int Worn => _items.Count(i => i.m_durability < 100f);

        /// <summary>
        /// With a 0.1 delay, one item is repaired the moment the panel opens, so Worn drops from 3
        /// to 2. The next 0.1 s frame repairs the other bench item, leaving 1. A further frame
        /// leaves the forge item at 10.
        /// </summary>
        [Fact]
        public void OpeningAWorkbenchRepairsItsItemsOnePerDelay()
        {
            BelrilorPlugin.Cfg.AutoRepairDelay.Value = 0.1f;
            _bench.Interact(_player, false, false);
            Assert.Equal(2, Worn);
            Time.RunFrame(0.1f);
            Assert.Equal(1, Worn);
            Time.RunFrame(0.1f);
            Assert.Equal(10f, _items[2].m_durability);
            Assert.Equal("Repaired 2 items", MessageHud.instance.m_messages.Last());
        }

        [Fact]
        public void RepairsOnlyWhenItShouldAndStopsWhenThePanelCloses()
        {
            var cfg = BelrilorPlugin.Cfg;
            cfg.AutoRepairDelay.Value = 0f;
            cfg.AutoRepairEnabled.Value = false;
            // Each case leaves the panel open at the bench, where a repair could run.
            _bench.Interact(_player, false, false);
            // None of the next three calls may repair: hold is true, then the user is a plain
            // Humanoid rather than the local player, then the bench has m_canRepair off. Worn
            // still at 3 shows that.
            cfg.AutoRepairEnabled.Value = true;
            _bench.Interact(_player, true, false);
            _bench.Interact(_world.AddComponent<Humanoid>(), false, false);
            _bench.m_canRepair = false;
            _bench.Interact(_player, false, false);
            Assert.Equal(3, Worn);

            _bench.m_canRepair = true;
            // With a zero delay, both bench items are repaired within this one call.
            _bench.Interact(_player, false, false);
            Assert.Equal(1, Worn);
            Assert.Equal("Repaired 2 items", MessageHud.instance.m_messages.Last());

            _items[0].m_durability = _items[1].m_durability = 10f;
            cfg.AutoRepairDelay.Value = 0.1f;
            // Opening the panel repairs one of the two re-worn items at once. After the panel
            // hides, two full delays pass and Worn stays at 2, so closing the panel stopped the
            // rest.
            _bench.Interact(_player, false, false);
            InventoryGui.instance.Hide();
            Time.RunFrame(0.1f);
            Time.RunFrame(0.1f);
            Assert.Equal(2, Worn);
        }
    }
}
