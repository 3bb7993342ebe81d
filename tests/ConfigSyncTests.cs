/*
 * Tests config sync between a server and a client that are both this one process. Play switches
 * the process between the two roles. Connect makes a fresh ZNet and connection. Pass hands each
 * peer's queued RPC packages to the other peer by hand. Because both sides share the same config
 * entries, the test can see both what the server sends and whether the server accepts anything
 * back. The case checks that locked values reach the client and stay until it disconnects, and
 * that unsynced entries stay local. It also checks that a client's package changes nothing on the
 * server, and that an unlocked server leaves the client's own values in force.
 */
using System.Collections.Generic;
using HarmonyLib;
using ServerSync;
using UnityEngine;
using Xunit;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class ConfigSyncTests
    {
        /// <summary>
        /// Each role keeps its own peer list across Play calls. Connect clears both lists.
        /// </summary>
        private static readonly List<ZNetPeer> ServerPeers = new(), ClientPeers = new();

        // The one process plays the server (session 1) or the client (session 2); the config entries are shared.
        internal static void Play(bool server)
        {
            // Play must run before acting as either side, since the server flag, the peers and the
            // session id are static game state read by everything that follows.
            ZNet.instance.m_isServer = server;
            ZNet.instance.m_peers = server ? ServerPeers : ClientPeers;
            ZDOMan.instance.m_sessionID = server ? 1 : 2;
        }

        internal static void Pass(ZNetPeer from, ZNetPeer to)
        {
            while (from.m_rpc.m_sent.Count > 0) to.m_rpc.HandlePackage(from.m_rpc.m_sent.Dequeue());
        }

        // A client with this version (null: without the plug-in) connects; the server has answered, the client not yet read it.
        internal static (ZNetPeer Server, ZNetPeer Client) Connect(string version)
        {
            new GameObject("net").AddComponent<ZNet>();
            ServerPeers.Clear();
            ClientPeers.Clear();
            var (server, client) = (new ZNetPeer(), new ZNetPeer());
            var sync = BelrilorPlugin.Cfg.Sync;
            var own = sync.CurrentVersion;
            Play(false);
            // Only the client's handshake is sent under the given version. The real version is
            // restored before the server side runs.
            sync.CurrentVersion = version ?? own;
            ZNet.instance.OnNewConnection(client);
            sync.CurrentVersion = own;
            // For a client without the plug-in, the first package the client queued is dropped, so
            // the server never reads it.
            if (version == null) client.m_rpc.m_sent.Dequeue();
            Play(true);
            ZNet.instance.OnNewConnection(server);
            // Ends in the server role, with the server's reply queued on the server peer and not
            // yet passed to the client.
            Pass(client, server);
            return (server, client);
        }

        /// <summary>
        /// Finds the wrapper for a config entry through ServerSync's private _allConfigs list.
        /// Returns null when no entry matches the section and key.
        /// </summary>
        private static OwnConfigEntryBase Entry(string section, string key) =>
            Traverse.Create(BelrilorPlugin.Cfg.Sync).Field<List<OwnConfigEntryBase>>("_allConfigs").Value
                .Find(e => e.BaseConfig.Section == section && e.BaseConfig.Key == key);

        [Fact]
        public void ClientTakesTheLockedServerValuesUntilItLeaves()
        {
            var crops = Entry("FasterCrops", "SpeedMultiplier");
            var lockEntry = Entry("Server", "LockConfiguration").BaseConfig;
            var (oldCrops, oldMax) = (crops.BaseConfig.BoxedValue, BelrilorPlugin.Cfg.ItemFinderMaxResults.Value);

            // The server has 5 and MaxResults 40; the client 2 and 30, and keeps its MaxResults.
            (ZNetPeer Server, ZNetPeer Client) Join(bool locked)
            {
                // The server values are set before connecting, so the connection carries them.
                lockEntry.BoxedValue = locked;
                crops.BaseConfig.BoxedValue = 5f;
                BelrilorPlugin.Cfg.ItemFinderMaxResults.Value = 40;
                var peers = Connect(BelrilorPlugin.PluginVersion);
                Play(false);
                // The client's own values are set after connecting but before the reply is read.
                // The synced value should then push them aside without losing them.
                crops.BaseConfig.BoxedValue = 2f;
                BelrilorPlugin.Cfg.ItemFinderMaxResults.Value = 30;
                Pass(peers.Server, peers.Client);
                Assert.Equal(30, BelrilorPlugin.Cfg.ItemFinderMaxResults.Value);
                return peers;
            }

            try
            {
                var (server, client) = Join(true);
                // The shared value now reads 5 from the server, while 2 is kept as the client's
                // local base value.
                Assert.Equal((5f, 2f), (BelrilorPlugin.Cfg.FasterCropsSpeedMultiplier.Value, crops.LocalBaseValue));
                Assert.Equal(2f, new GameObject("crop").AddComponent<Plant>().GetGrowTime());

                // The client's own edit is kept for later, an unsynced one holds at once, and its package is no order to the server.
                crops.BaseConfig.BoxedValue = 3f;
                BelrilorPlugin.Cfg.ItemFinderMaxResults.Value = 20;
                var pkg = new ZPackage();
                pkg.Write(true);
                pkg.Write(1);
                pkg.Write("FasterCrops");
                pkg.Write("SpeedMultiplier");
                pkg.Write("9");
                // A package naming the synced entry with value 9 goes from the client to the
                // server. If the server accepted it, the shared entry would read 9.
                client.m_rpc.Invoke(BelrilorPlugin.PluginGuid + " ConfigSync", pkg);
                Play(true);
                Pass(client, server);
                Assert.Equal((5f, 3f, 20), (BelrilorPlugin.Cfg.FasterCropsSpeedMultiplier.Value, crops.LocalBaseValue, BelrilorPlugin.Cfg.ItemFinderMaxResults.Value));

                BelrilorPlugin.Cfg.FasterCropsSpeedMultiplier.Value = 6f;
                Play(false);
                Pass(server, client);
                Assert.Equal((6f, 3f), (BelrilorPlugin.Cfg.FasterCropsSpeedMultiplier.Value, crops.LocalBaseValue));
                ZNet.instance.Disconnect(client);
                // After disconnecting, the client's own 3 is back in force and no local base value
                // is held.
                Assert.Equal((3f, null), (BelrilorPlugin.Cfg.FasterCropsSpeedMultiplier.Value, crops.LocalBaseValue));

                // Unlocked, the server's 5 still arrives, but the client's later edit to 3 applies
                // directly, with nothing held aside.
                Join(false);
                crops.BaseConfig.BoxedValue = 3f;
                Assert.Equal((3f, null), (BelrilorPlugin.Cfg.FasterCropsSpeedMultiplier.Value, crops.LocalBaseValue));
            }
            finally
            {
                // Puts the lock back on and restores the two values, for the other tests in the
                // collection.
                lockEntry.BoxedValue = true;
                crops.BaseConfig.BoxedValue = oldCrops;
                BelrilorPlugin.Cfg.ItemFinderMaxResults.Value = oldMax;
            }
        }
    }
}
