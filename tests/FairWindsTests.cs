/*
 * Checks that wind set through SetTargetWind is bent toward a ship's heading only for a local
 * player aboard, at sea height, within range and with debug wind off. Blow builds a throwaway
 * world, sets the max wind angle for one call, puts the old value back and returns the direction
 * the game then reports.
 */
using UnityEngine;
using Xunit;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class FairWindsTests
    {
        /// <summary>
        /// Blows straight against the +z heading, 180 degrees off, so it lies outside any max angle
        /// below 180.
        /// </summary>
        private static readonly Vector3 Headwind = new Vector3(0f, 0f, -1f);

        // The wind the game blows after SetTargetWind, for a local player at `at`, aboard a ship heading +z or not.
        private static Vector3 Blow(Vector3 wind, float maxAngle = 90f, Vector3 at = default, bool aboard = true, bool debug = false)
        {
            var world = new GameObject("sea", typeof(EnvMan), typeof(Ship));
            var env = world.GetComponent<EnvMan>();
            env.m_debugWind = debug;
            var player = Player.m_localPlayer = new GameObject("sailor").AddComponent<Player>();
            player.transform.position = at;
            if (aboard) world.GetComponent<Ship>().m_players.Add(player);
            float angle = BelrilorPlugin.Cfg.FairWindsMaxWindAngle.Value;
            // The config is shared by every test in the plugin collection, so the old value is
            // kept and put back in finally even if SetTargetWind throws.
            BelrilorPlugin.Cfg.FairWindsMaxWindAngle.Value = maxAngle;
            try
            {
                env.SetTargetWind(wind, 1f);
                return env.GetWindDir();
            }
            finally
            {
                BelrilorPlugin.Cfg.FairWindsMaxWindAngle.Value = angle;
                Object.Destroy(world);
                Object.Destroy(player.gameObject);
            }
        }

        [Fact]
        public void HeadwindOnAShipBecomesACrosswind() => Assert.True(Blow(Headwind) == new Vector3(1f, 0f, 0f));

        [Fact]
        public void OnlyWindOutsideTheAngleAboardAtSeaIsBent()
        {
            // With a 45 degree limit, the 180 degree headwind is pulled in until it sits exactly
            // 45 degrees from +z. The default 90 gives the (1,0,0) crosswind above.
            Assert.Equal(45f, Vector3.Angle(Vector3.forward, Blow(Headwind, 45f)), 3);
            var inside = new Vector3(0.6f, 0f, 0.8f);
            // (0.6, 0, 0.8) is about 37 degrees off +z, inside 90, so it passes unchanged.
            Assert.Equal(inside, Blow(inside));
            Assert.Equal(Headwind, Blow(Headwind, aboard: false));
            // Each case breaks one condition: a height of 3500, an x past 10000, or debug wind.
            // The headwind then stays as given.
            Assert.Equal(Headwind, Blow(Headwind, at: new Vector3(0f, 3500f, 0f)));
            Assert.Equal(Headwind, Blow(Headwind, at: new Vector3(10001f, 0f, 0f)));
            Assert.Equal(Headwind, Blow(Headwind, debug: true));
        }
    }
}
