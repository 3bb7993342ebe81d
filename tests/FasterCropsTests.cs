/*
 * Checks that Plant.GetGrowTime is halved when faster crops are on at x2 and untouched when off.
 * GrowTime saves both shared config values, sets them, measures a 100 s plant and restores them in
 * finally.
 */
using UnityEngine;
using Xunit;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class FasterCropsTests
    {
        private static float GrowTime(bool on)
        {
            bool enabled = BelrilorPlugin.Cfg.FasterCropsEnabled.Value;
            float speed = BelrilorPlugin.Cfg.FasterCropsSpeedMultiplier.Value;
            BelrilorPlugin.Cfg.FasterCropsEnabled.Value = on;
            BelrilorPlugin.Cfg.FasterCropsSpeedMultiplier.Value = 2f;
            try
            {
                var plant = new GameObject("carrot").AddComponent<Plant>();
                plant.m_growTime = 100f;
                // 100 s divided by the x2 multiplier gives the 50 expected when on.
                return plant.GetGrowTime();
            }
            finally
            {
                BelrilorPlugin.Cfg.FasterCropsEnabled.Value = enabled;
                BelrilorPlugin.Cfg.FasterCropsSpeedMultiplier.Value = speed;
            }
        }

        [Fact]
        public void PlantGrowsTwiceAsFast() => Assert.Equal(50f, GrowTime(true));

        [Fact]
        public void OffLeavesTheGamesGrowTime() => Assert.Equal(100f, GrowTime(false));
    }
}
