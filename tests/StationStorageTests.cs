/*
 * Tests the larger station storage of a smelter: with the feature on, ore and fuel capacity are
 * multiplied, Shift adds up to ten carried items at once, and the hover text shows the raised
 * capacity and a Shift hint. Play builds the smelter and a local player, sets the two settings,
 * runs the test body and restores the state in its finally block. Give, Has and Said stock
 * inventories, count items and check the last HUD message.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class StationStorageTests
    {
        /// <summary>
        /// Used both as item names and as localization tokens, so inventory counts, messages and
        /// hover text can all be matched against them.
        /// </summary>
        private const string Ore = "$item_copperore", Coal = "$item_coal";

        // A smelter of 10 ore and 20 fuel, the local player carrying ore and coal, the feature on (x3) or off.
        private static void Play(bool on, int ore, int coal, Action<Smelter, Player> body)
        {
            // Saved so the finally block can put back whatever the shared plugin collection had
            // set.
            bool enabled = BelrilorPlugin.Cfg.StationStorageEnabled.Value;
            int capacity = BelrilorPlugin.Cfg.StationStorageCapacityMultiplier.Value;
            BelrilorPlugin.Cfg.StationStorageEnabled.Value = on;
            BelrilorPlugin.Cfg.StationStorageCapacityMultiplier.Value = 3;
            Localization.Initialize();
            var go = new GameObject("smelter");
            // Kept inactive so the Smelter's Awake runs only at activation below, once the
            // switches, fuel item and conversion are assigned.
            go.SetActive(false);
            var s = go.AddComponent<Smelter>();
            s.m_addOreSwitch = new GameObject("ore").AddComponent<Switch>();
            s.m_addWoodSwitch = new GameObject("wood").AddComponent<Switch>();
            s.m_maxFuel = 20;
            s.m_addOreTooltip = "$piece_smelter_additem";
            s.m_fuelItem = Item(Coal);
            s.m_conversion.Add(new Smelter.ItemConversion { m_from = Item(Ore) });
            go.SetActive(true);
            // The test player is also registered as Player.m_localPlayer, which finally resets to
            // null.
            var player = Player.m_localPlayer = new GameObject("player").AddComponent<Player>();
            Give(s, player, ore, coal);
            try { body(s, player); }
            finally
            {
                BelrilorPlugin.Cfg.StationStorageEnabled.Value = enabled;
                BelrilorPlugin.Cfg.StationStorageCapacityMultiplier.Value = capacity;
                // Shift and gamepad state are static, so they are cleared for the next test.
                ZInput.s_held.Remove(KeyCode.LeftShift);
                ZInput.GamepadActive = false;
                UnityEngine.Object.Destroy(player.gameObject);
                Player.m_localPlayer = null;
            }
        }

        private static ItemDrop Item(string name)
        {
            var drop = new GameObject(name).AddComponent<ItemDrop>();
            drop.m_itemData.m_shared.m_name = name;
            return drop;
        }

        private static void Give(Smelter s, Humanoid user, int ore, int coal)
        {
            user.GetInventory().AddItem(s.m_conversion[0].m_from.gameObject, ore);
            user.GetInventory().AddItem(s.m_fuelItem.gameObject, coal);
        }

        private static int Has(Humanoid user, string name) => user.GetInventory().CountItems(name);

        private static void Said(string text) => Assert.Equal(Localization.instance.Localize(text), MessageHud.instance.m_messages.Last());

        [Fact]
        public void ShiftAddsTenUpToTheRaisedCapacity()
        {
            Play(true, 40, 70, (s, player) =>
            {
                ZInput.s_held.Add(KeyCode.LeftShift);
                // With multiplier 3 the caps are 30 ore and 60 coal. So 40 ore allow three adds of
                // 10 and 70 coal allow six, each leaving 10 in the inventory once the next add
                // reports full.
                foreach (var (sw, name, adds) in new[] { (s.m_addOreSwitch, Ore, 3), (s.m_addWoodSwitch, Coal, 6) })
                {
                    for (int i = 0; i < adds; i++)
                    {
                        Assert.True(sw.Interact(player, false, false));
                        Said($"$msg_added {name} x10");
                    }
                    Assert.False(sw.Interact(player, false, false));
                    Said("$msg_itsfull");
                    Assert.Equal(10, Has(player, name));
                }
            });
        }

        [Fact]
        public void ShiftAddTakesWhatIsCarriedAndNeverBatchesHeldOrOthersAdds()
        {
            Play(true, 5, 5, (s, player) =>
            {
                ZInput.s_held.Add(KeyCode.LeftShift);
                var other = new GameObject("other").AddComponent<Humanoid>();
                Give(s, other, 20, 20);
                foreach (var (sw, name) in new[] { (s.m_addOreSwitch, Ore), (s.m_addWoodSwitch, Coal) })
                {
                    // A held interaction adds nothing, and a Humanoid other than the local player
                    // adds only one item even with Shift down (20 becomes 19).
                    Assert.False(sw.Interact(player, true, false));
                    Assert.True(sw.Interact(other, false, false));
                    Assert.Equal((5, 19), (Has(player, name), Has(other, name)));
                    // With only 5 carried, the Shift add takes all 5 rather than failing for lack
                    // of 10.
                    Assert.True(sw.Interact(player, false, false));
                    Said($"$msg_added {name} x5");
                    Assert.Equal(0, Has(player, name));
                }
            });
        }

        // Without Shift the game adds one at a time up to the raised capacity; off, Shift is ignored.
        [Theory]
        [InlineData(true, 30)]
        [InlineData(false, 10)]
        public void SingleAddsFillTheCapacity(bool on, int capacity)
        {
            Play(on, 40, 0, (s, player) =>
            {
                if (!on) ZInput.s_held.Add(KeyCode.LeftShift);
                // Each single add removes exactly one ore, so after i adds 40 - i remain; with the
                // feature off, holding Shift changes nothing and the cap stays at 10.
                for (int i = 1; i <= capacity; i++)
                    Assert.Equal((true, 40 - i), (s.m_addOreSwitch.Interact(player, false, false), Has(player, Ore)));
                Said($"$msg_added {Ore}");
                Assert.False(s.m_addOreSwitch.Interact(player, false, false));
                Said("$msg_itsfull");
            });
        }

        [Fact]
        public void HoverShowsTheRaisedCapacityAndTheShiftHint()
        {
            Play(true, 0, 0, (s, player) =>
            {
                // With the feature on, the ore hover has three lines: the count against the raised
                // cap, the normal add prompt, and the Shift prompt with (x10).
                string[] lines = s.m_addOreSwitch.m_onHover().Split('\n');
                Assert.Equal(3, lines.Length);
                Assert.EndsWith("(0/30)", lines[0]);
                Assert.EndsWith("$piece_smelter_additem", lines[1]);
                Assert.EndsWith("$piece_smelter_additem (x10)", lines[2]);
                Assert.EndsWith($"{Coal} (x10)", s.m_addWoodSwitch.m_onHover());
                Assert.Contains("(0/60)", s.m_addWoodSwitch.m_onHover());
                // The smelter's own maxima stay at 10 and 20; the raised caps show only in the
                // hover text and in how much can be added.
                Assert.Equal((10, 20), (s.m_maxOre, s.m_maxFuel));
                ZInput.GamepadActive = true;
                // On a gamepad the Shift hint line is dropped.
                Assert.Equal(2, s.m_addOreSwitch.m_onHover().Split('\n').Length);
                BelrilorPlugin.Cfg.StationStorageEnabled.Value = false;
                ZInput.GamepadActive = false;
                // With the feature off, the first line shows the plain cap of 10 and no hint line
                // follows.
                Assert.Matches(@"^ \(0/10\)\n[^\n]*$", s.m_addOreSwitch.m_onHover());
            });
        }
    }
}
