/*
 * Kills a player holding two foods with a 200-point hit and checks that both foods survive the
 * death only while the keep-food setting is on. The setting is saved first and restored in a
 * finally block, so tests sharing the plugin collection still see the old value.
 */
using UnityEngine;
using Xunit;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class KeepFoodOnDeathTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DyingKeepsBothFoodsOnlyWhileOn(bool on)
        {
            var player = new GameObject("eater").AddComponent<Player>();
            var foods = new[] { new Player.Food { m_time = 300f }, new Player.Food { m_time = 120f } };
            player.GetFoods().AddRange(foods);
            bool enabled = BelrilorPlugin.Cfg.KeepFoodOnDeathEnabled.Value;
            BelrilorPlugin.Cfg.KeepFoodOnDeathEnabled.Value = on;
            try
            {
                player.Damage(new HitData { m_damage = 200f });
            }
            finally
            {
                BelrilorPlugin.Cfg.KeepFoodOnDeathEnabled.Value = enabled;
                Object.Destroy(player.gameObject);
            }
            Assert.True(player.IsDead());
            // With the setting on, the list must still hold the same two entries in their original
            // order; with it off, the list must be empty.
            Assert.Equal(on ? foods : new Player.Food[0], player.GetFoods());
        }
    }
}
