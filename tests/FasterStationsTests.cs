/*
 * Checks that smelters, windmills, cooking stations, fermenters, beehives and sap collectors work
 * twice as fast when the feature is on at x2, while each station's own configured time stays as
 * set. Run swaps the two shared config values around a body and hands it a fresh ZNet. The helpers
 * move that ZNet's m_netTime to step the game clock. Smelt and Cook drive one station through its
 * update method and report what it produced; the fermenter test does the same for three stations
 * at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class FasterStationsTests
    {
        // Runs body with the feature on at x2, or off, on a fresh game clock at 0.
        private static void Run(bool on, Action<ZNet> body)
        {
            bool enabled = BelrilorPlugin.Cfg.FasterStationsEnabled.Value;
            float speed = BelrilorPlugin.Cfg.FasterStationsSpeedMultiplier.Value;
            BelrilorPlugin.Cfg.FasterStationsEnabled.Value = on;
            BelrilorPlugin.Cfg.FasterStationsSpeedMultiplier.Value = 2f;
            // A new ZNet per run gives a clock starting at 0, so the times set later are elapsed
            // seconds.
            try { body(new GameObject("znet").AddComponent<ZNet>()); }
            finally
            {
                BelrilorPlugin.Cfg.FasterStationsEnabled.Value = enabled;
                BelrilorPlugin.Cfg.FasterStationsSpeedMultiplier.Value = speed;
            }
        }

        private static ItemDrop Item(string name)
        {
            var drop = new GameObject(name).AddComponent<ItemDrop>();
            drop.m_itemData.m_shared.m_name = name;
            return drop;
        }

        // Bars out of 10 ore in 60 s from a 30 s smelter, with fuel or (a windmill) without.
        private static int Smelt(bool on, bool fuel)
        {
            int bars = 0;
            Run(on, znet =>
            {
                var user = new GameObject("user").AddComponent<Humanoid>();
                var s = new GameObject("smelter").AddComponent<Smelter>();
                s.m_secPerProduct = 30f;
                s.m_fuelItem = fuel ? Item("coal") : null;
                s.m_conversion.Add(new Smelter.ItemConversion { m_from = Item("ore"), m_to = Item("bar") });
                user.GetInventory().AddItem(s.m_conversion[0].m_from.gameObject, 10);
                // Ten calls load the ten ore added to the user's inventory above.
                for (int i = 0; i < 10; i++) s.OnAddOre(null, user, null);
                if (fuel) user.GetInventory().AddItem(s.m_fuelItem.gameObject, 10);
                // fuel is part of the loop condition, so without fuel OnAddFuel is never called
                // and the smelter works like a windmill.
                for (int i = 0; fuel && i < 10; i++) s.OnAddFuel(null, user, null);
                // Starts from minus the bar drops already present, because s_instances can still
                // hold drops from other runs. The later count then adds only the bars made by this
                // update.
                bars = -ItemDrop.s_instances.Count(d => d.name.StartsWith("bar"));
                znet.m_netTime = 60;
                // One update after 60 s. At 30 s per bar that makes 2 bars normally and 4 at x2,
                // as the test asserts.
                s.UpdateSmelter();
                bars += ItemDrop.s_instances.Count(d => d.name.StartsWith("bar"));
                // The speed-up must not be made by rewriting the station's own time.
                Assert.Equal(30f, s.m_secPerProduct);
            });
            return bars;
        }

        // What a spit holds at each game time given, cooking a 20 s item.
        private static string[] Cook(bool on, params double[] times)
        {
            var seen = new List<string>();
            Run(on, znet =>
            {
                var conversion = new CookingStation.ItemConversion { m_from = Item("raw"), m_to = Item("done"), m_cookTime = 20f };
                var spit = new GameObject("spit").AddComponent<CookingStation>();
                spit.m_conversion.Add(conversion);
                spit.m_overCookedItem = Item("burnt");
                spit.m_slots[0] = conversion.m_from;
                foreach (double t in times)
                {
                    // Each value is an absolute clock time, not a step. The spit is updated once
                    // per value and the name of its slot is recorded.
                    znet.m_netTime = t;
                    spit.UpdateCooking();
                    seen.Add(spit.m_slots[0].name);
                }
                Assert.Equal(20f, conversion.m_cookTime);
            });
            return seen.ToArray();
        }

        [Fact]
        public void SmeltersAndWindmillsMakeTwiceAsMany()
        {
            Assert.Equal(4, Smelt(true, true));
            Assert.Equal(4, Smelt(true, false));
            Assert.Equal(2, Smelt(false, true));
        }

        [Fact]
        public void CookingIsFasterButBurnsAfterTheGamesWindow()
        {
            // At x2 the 20 s cook is done by 10 s, so it reads done at 12 and at 25, yet it still
            // burns at 31. Off, it is still raw at 12 and burnt at 41.
            Assert.Equal(new[] { "done", "done", "burnt" }, Cook(true, 12, 25, 31));
            Assert.Equal(new[] { "raw", "burnt" }, Cook(false, 12, 41));
        }

        [Theory]
        [InlineData(true, Fermenter.Status.Ready, 4)]
        [InlineData(false, Fermenter.Status.Fermenting, 2)]
        public void FermenterHiveAndTapperFollowTheToggle(bool on, Fermenter.Status status, int units)
        {
            Run(on, znet =>
            {
                var fermenter = new GameObject("fermenter").AddComponent<Fermenter>();
                fermenter.m_content = "mead";
                var hive = new GameObject("hive").AddComponent<Beehive>();
                var tap = new GameObject("tap").AddComponent<SapCollector>();
                // The hive and the tapper tick at 20 s. The clock then moves to 1300 s, which the
                // fermenter reads when asked for its status.
                znet.m_netTime = 20;
                hive.UpdateBees();
                tap.UpdateTick();
                znet.m_netTime = 1300;
                // 1300 s is past half of the 2400 s fermentation, so only the x2 rate makes it
                // Ready. Hive and tap levels are 2 normally and 4 at x2.
                Assert.Equal((status, units, units), (fermenter.GetStatus(), hive.GetHoneyLevel(), tap.GetLevel()));
                Assert.Equal(2400f, fermenter.m_fermentationDuration);
            });
        }
    }
}
