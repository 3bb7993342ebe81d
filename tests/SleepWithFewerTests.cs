/*
 * Tests the sleep rule that lets a night be skipped while fewer than all players are in bed. World
 * builds a minimal game whose ZNet, EnvMan and Game components share one object, with three
 * characters (the local one and two peers) stored as ZDOs carrying an in-bed flag. Each test then
 * calls Game.UpdateSleeping and checks EnvMan.instance.IsTimeSkipping and the messages sent to the
 * peers.
 */
using UnityEngine;
using Xunit;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class SleepWithFewerTests
    {
        // Days of 20 s: 2017 is night, 2008 day. The local player is not in bed unless all three are.
        private static (GameObject go, Game game, ZNetPeer[] peers) World(bool server, bool night, int inBed)
        {
            var go = new GameObject("sleep", typeof(ZNet), typeof(EnvMan), typeof(Game));
            var net = go.GetComponent<ZNet>();
            net.m_isServer = server;
            net.m_netTime = night ? 2017 : 2008;
            go.GetComponent<EnvMan>().m_dayLengthSec = 20f;
            // Peer uids 2 and 3 match the owners given to their characters below.
            var peers = new[] { new ZNetPeer { m_uid = 2 }, new ZNetPeer { m_uid = 3 } };
            net.m_peers.AddRange(peers);
            ZDOID Character(long owner, bool bed)
            {
                ZDO zdo = ZDOMan.instance.CreateNewZDO(Vector3.zero, 0);
                zdo.SetOwner(owner);
                zdo.Set(ZDOVars.s_inBed, bed);
                return zdo.m_uid;
            }
            // Beds fill in order peer 2, peer 3, then the local player: inBed 1 puts only peer 2
            // in bed, and 3 puts everyone in bed.
            net.m_characterID = Character(1, inBed > 2);
            peers[0].m_characterID = Character(2, inBed > 0);
            peers[1].m_characterID = Character(3, inBed > 1);
            return (go, go.GetComponent<Game>(), peers);
        }

        [Fact]
        public void OneSleeperSkipsTheNight()
        {
            var (go, game, peers) = World(true, true, 1);
            BelrilorPlugin.Cfg.SleepWithFewerRequiredSleepers.Value = 1;
            try
            {
                game.UpdateSleeping();
                Assert.True(EnvMan.instance.IsTimeSkipping());
                // Only the peer in bed gets the start message, while the stop message below goes
                // to both peers.
                Assert.Equal(new[] { "2>SleepStart" }, GlobalChatTests.Sent(peers[0]));
                Assert.Empty(GlobalChatTests.Sent(peers[1]));

                Time.RunFrame(0.02f);
                game.UpdateSleeping();
                Assert.Equal(new[] { "0>SleepStop" }, GlobalChatTests.Sent(peers[0]));
                Assert.Equal(new[] { "0>SleepStop" }, GlobalChatTests.Sent(peers[1]));

                // Afternoon 8 s later: still cooling down; night 12 s later: skips again.
                ZNet.instance.m_netTime = 2033;
                game.UpdateSleeping();
                Assert.False(EnvMan.instance.IsTimeSkipping());
                ZNet.instance.m_netTime = 2037;
                game.UpdateSleeping();
                Assert.True(EnvMan.instance.IsTimeSkipping());
            }
            finally
            {
                Object.Destroy(go);
            }
        }

        /// <summary>
        /// Rows read as enabled, server, night, required, in bed, skips. The count must reach
        /// required unless everyone sleeps (5 required with 3 in bed still skips). Day, a client,
        /// or too few sleepers never skip, and with the feature off only all three in bed skip.
        /// </summary>
        [Theory]
        [InlineData(true, true, true, 2, 1, false)]
        [InlineData(true, true, true, 5, 3, true)]
        [InlineData(true, true, false, 1, 1, false)]
        [InlineData(true, false, true, 1, 3, false)]
        [InlineData(false, true, true, 1, 1, false)]
        [InlineData(false, true, true, 1, 3, true)]
        public void SkipsOnlyWhenTheRulesAllow(bool enabled, bool server, bool night, int required, int inBed, bool skips)
        {
            var (go, game, _) = World(server, night, inBed);
            var cfg = BelrilorPlugin.Cfg;
            cfg.SleepWithFewerEnabled.Value = enabled;
            cfg.SleepWithFewerRequiredSleepers.Value = required;
            try
            {
                game.UpdateSleeping();
                Assert.Equal(skips, EnvMan.instance.IsTimeSkipping());
            }
            finally
            {
                // Set back to on and 1; OneSleeperSkipsTheNight relies on the enabled flag, which
                // it never sets itself.
                cfg.SleepWithFewerEnabled.Value = true;
                cfg.SleepWithFewerRequiredSleepers.Value = 1;
                Object.Destroy(go);
            }
        }
    }
}
